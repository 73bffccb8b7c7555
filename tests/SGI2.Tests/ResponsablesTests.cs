/*
 * Checks that the responsible departments of one evidence item can be changed. Both departments
 * are listed on its assignment page. After the posted form marks only one as responsible, the
 * summary row and the Responsables table keep just that one.
 */
using Xunit;

namespace SGI2.Tests
{
    public class ResponsablesTests : Prueba
    {
        [Fact]
        public async Task SeMarcanDosYSeDesmarcaUno()
        {
            var admin = await EntrarAdministrador();
            var (a, b) = (Unico("RA") + "X", Unico("RB") + "X");
            var ida = await CrearDepartamento(admin, a);
            var idb = await CrearDepartamento(admin, b);
            var ev = await CrearEvidencia(admin, ida, idb);
            // The description followed by its closing cell tag marks where this evidence's row
            // starts on the summary page. The two splits then cut out that row alone. If the
            // description is not on the page, index [1] throws and the test fails.
            var desc = Consultar(c => c.Evidencias.Find(ev).Descripcion) + "</td>";
            var pagina = await Pagina(admin, $"/Responsables/Asignar/{ev}");
            Assert.Contains($"DEPTO {a}", pagina);
            Assert.Contains($"DEPTO {b}", pagina);
            var fila = (await Pagina(admin, "/Responsables")).Split(desc)[1].Split("</tr>")[0];
            Assert.Contains($"DEPTO {b}", fila);

            pagina = await Texto(await Enviar(admin, "/Responsables/Asignar", ("IdEvidencia", $"{ev}"), ("Departamentos[0].Id", $"{ida}"), ("Departamentos[0].Responsable", "true"),
                ("Departamentos[1].Id", $"{idb}"), ("Departamentos[1].Responsable", "false")));
            fila = pagina.Split(desc)[1].Split("</tr>")[0];
            Assert.Contains($"DEPTO {a}", fila);
            Assert.DoesNotContain($"DEPTO {b}", fila);
            Assert.Equal(1, Consultar(c => c.Responsables.Count(x => x.IdEvidencia == ev)));
        }
    }
}
