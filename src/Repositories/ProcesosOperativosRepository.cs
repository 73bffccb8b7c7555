/*
 * Reads operational process records through the EF Core context, hiding soft-deleted rows
 * (Eliminado true) from every lookup. Each lookup eager-loads the parent strategic process, and
 * two variants also load the process's procedures or its evidence. Validate replaces the base
 * check with required-text rules for an entity.
 */
using Microsoft.EntityFrameworkCore;
using SGI2.Models;
using System.Collections.Generic;
using System.Linq;

namespace SGI2.Repositories
{
    public class ProcesosOperativosRepository : Repository<Procesooperativo>
    {
        public ProcesosOperativosRepository(sgidb3Context context) : base(context) { }

        /// <summary>
        /// Yields null when no row has this id or the row is soft-deleted.
        /// </summary>
        public Procesooperativo GetByProcesoOperativo(int id)
        {
            return Context.Procesooperativos
                .Include(x => x.IdProcesoEstrategicoNavigation)
                .FirstOrDefault(x => x.Id == id && x.Eliminado == false);
        }
        public IEnumerable<Procesooperativo> GetByProcesoOperativosXPEstrategico(int id)
        {
            // ToList runs the query at once; an id with no live children gives an empty list,
            // never null.
            return Context.Procesooperativos.Where(x => x.IdProcesoEstrategico == id && x.Eliminado == false).ToList();
        }
        public Procesooperativo GetByProcesoOperativoDocumentos(int id)
        {
             Procesooperativo? consulta = Context.Procesooperativos
                .Include(x=> x.Procedimientos)
                .Include(x => x.IdProcesoEstrategicoNavigation)
                .FirstOrDefault(x=>x.Id == id  && x.Eliminado == false);
              
            // The ! only silences the nullable warning; a missing or deleted id still returns
            // null.
            return consulta!;
        }
          public Procesooperativo GetByProcesoOperativoEvidencias(int id)
        {
             Procesooperativo? consulta = Context.Procesooperativos
                .Include(x=> x.Evidencia)
                .Include(x => x.IdProcesoEstrategicoNavigation)
                .FirstOrDefault(x=>x.Id == id  && x.Eliminado == false);
              
            return consulta!;
        }
        public override bool Validate(Procesooperativo entidad, out List<string> errores)
        {
            errores = new List<string>();
            // Each blank or whitespace-only field adds its own message, so all three problems are
            // reported together; the result is true only when the list stays empty.
            if(string.IsNullOrWhiteSpace(entidad.Entrada))
                errores.Add("No se ha especificado la entrada del proceso operativo");
              if(string.IsNullOrWhiteSpace(entidad.Proceso))
                errores.Add("No se ha especificado el proceso a utilizar ");
              if(string.IsNullOrWhiteSpace(entidad.Salida))
                errores.Add("No se ha especificado la salida del proceso operativo ");

            return errores.Count == 0;
        }
    }
}
