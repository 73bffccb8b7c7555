using Microsoft.EntityFrameworkCore;
using SGI2.Models;
using System.Collections.Generic;
using System.Linq;

namespace SGI2.Repositories
{
    public class ProcedimientosRepository : Repository<Procedimiento>
    {
        /// <summary>
        /// Assigns Context itself instead of passing it to the base constructor. This requires
        /// Repository&lt;T&gt; to allow that.
        /// </summary>
        public ProcedimientosRepository(sgidb3Context contexto)
        {
            Context = contexto;
        }

        /// <summary>
        /// Devuelve un solo registro del documento dependiendo de su clave unica que es el ID
        /// </summary>
        /// <param name="id">ID del registro que se usara para realizar la busqueda dentro de la base de datos</param>
        public Procedimiento GetByIdProcedimiento(int id)
        {
            // Returns null when the id is missing or soft-deleted. Loads the process and its
            // strategic process.
            var item = Context.Procedimientos.Include(x => x.IdProcesoNavigation).ThenInclude(x => x.IdProcesoEstrategicoNavigation).FirstOrDefault(x => x.Eliminado == false && x.Id == id);
            return item;
        }
        public override bool Validate(Procedimiento entidad, out List<string> errores)
        {
            errores = new List<string>();
            // Only the description is checked here; there is no duplicate check.
            if (string.IsNullOrWhiteSpace(entidad.Descripcion))
                errores.Add("No se ha especificado la descripción del documento a subir");
            return errores.Count == 0;
        }
    }
}
