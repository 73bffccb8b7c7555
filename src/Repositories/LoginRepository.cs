/*
 * Authenticates a key and password and builds the claims for the signed-in identity. The password
 * is transformed once with CifrarContraseña and compared to stored values, first among departments
 * and then among users. A department match returns at once, so the user table is not read. Both
 * paths add the active period's id and name. When the department table is empty, a first
 * department is seeded before the lookup.
 */
using SGI2.Models;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using SGI2;
using System.Web;

namespace SGI2.Repositories
{
    public class LoginRepository
    {
        /// <summary>
        /// Null until a login succeeds; it is then created anew with this repository's context.
        /// </summary>
        PeriodosRepository periodosRepository;
        public sgidb3Context Context { get; set; }
        public LoginRepository(sgidb3Context context)
        {
            Context = context;
        }
        /// <summary>
        /// La contraseña como se guarda y se compara al iniciar sesión.
        /// </summary>
        public static string CifrarContraseña(string contraseña) => Cifrado.CifradoTexto(contraseña + "SGIV#3");

        public List<Claim> IniciarSesion(string usuario, string contraseña)
        {
            string cifrada = CifrarContraseña(contraseña);

            // The seeded department has IdSuperior null, so signing in with it yields the
            // Administrador role.
            if (!Context.Departamentos.Any())
            {
                Departamento departamento = new Departamento
                {
                    Clave = "RD",
                    Nombre = "RD-ADMINISTRADOR",
                    IdSuperior = null,
                    Correo = "",
                    Eliminado = false,
                    Contraseña = Cifrado.CifradoTexto("RDSGIV#3")
                };


                Context.Departamentos.Add(departamento);
                Context.SaveChanges();
            }

            // The stored value is compared to the transformed password, not the raw one.
            // SingleOrDefault throws if more than one non-deleted department shares the key and
            // password.
            var departamentos = Context.Departamentos.SingleOrDefault(x => x.Eliminado == false && x.Clave == usuario && x.Contraseña == cifrada);
            if (departamentos != null)
            {
                periodosRepository = new PeriodosRepository(Context);
                // The Periodo claim is 0 when no period covers today, because GetIdPeriodoActivo
                // falls back to the default int.
                List<Claim> claims = new List<Claim>()
                {
                    new Claim(ClaimTypes.Name, departamentos.Nombre),
                    new Claim("Id", departamentos.Id.ToString()),
                    new Claim("Periodo", periodosRepository.GetIdPeriodoActivo().ToString()),
                };
                var per = periodosRepository.GetPeriodoActivo();
                // Joins the active period's Nombre and Año with a space, or stays empty when no
                // period is active.
                claims.Add(new Claim("NombrePeriodo", per == null ? "" : ($"{per.Nombre} {per.Año}")));
                // A department with no IdSuperior gets Administrador; every other department gets
                // Departamento.
                if (departamentos.IdSuperior == null)
                {
                    claims.Add(new Claim(ClaimTypes.Role, "Administrador"));
                }
                else
                {
                    claims.Add(new Claim(ClaimTypes.Role, "Departamento"));
                }

                return claims;
            }
            // Reached only when no department matched. The department navigation is loaded because
            // its Nombre becomes the Depto claim. Users always receive the Usuario role.
            var usuarios = Context.Usuarios.Include(x => x.IdDepartamentoNavigation).SingleOrDefault(x => x.Eliminado == false && x.Clave == usuario && x.Contraseña == cifrada);
            if (usuarios != null)
            {
                periodosRepository = new PeriodosRepository(Context);
                List<Claim> claims = new List<Claim>()
                {
                    new Claim(ClaimTypes.Name, usuarios.Nombre),
                    new Claim("Id", usuarios.Id.ToString()),
                    new Claim("Clave", usuarios.Clave),
                     new Claim("Depto", usuarios.IdDepartamentoNavigation.Nombre),
                     new Claim("IdDepto", usuarios.IdDepartamento.ToString()),
                    new Claim(ClaimTypes.Role, "Usuario"),
                    new Claim("Periodo", periodosRepository.GetIdPeriodoActivo().ToString()),
                };
                var per = periodosRepository.GetPeriodoActivo();
                claims.Add(new Claim("NombrePeriodo", per == null ? "" : ($"{per.Nombre} {per.Año}")));
                return claims;
            }
            // Null, not an empty list, signals that neither table matched.
            return null;
        }
    }
}
