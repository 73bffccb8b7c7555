/*
 * Reads and validates strategic process records through the `Context` inherited from the generic
 * `Repository` base. `Validate` collects error messages and upper-cases the name before checking
 * it against other non-deleted records. Most lookups skip rows whose `Eliminado` flag is set. Some
 * reach strategic processes indirectly, through evidence uploaded by a user or through a
 * department's responsibilities, and others eagerly load the operating processes with their
 * evidences and procedures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using SGI2.Models;

namespace SGI2.Repositories
{
    public class ProcesosEstrategicosRepository : Repository<Procesosestrategico>
    {
        public ProcesosEstrategicosRepository(sgidb3Context context) : base(context)
        {

        }

        public override bool Validate(Procesosestrategico entidad, out List<string> errores)
        {
            // Every check runs even after a failure, so the caller receives all messages at once;
            // the result is true only when the list stays empty.
            errores = new List<string>();
            if (string.IsNullOrWhiteSpace(entidad.Nombre))
            {
                errores.Add("No se ha especificado el nombre del proceso estratégico.");
            }
            // The entity itself is changed, so a caller that saves it stores the upper-case name;
            // a null name stays null. The duplicate checks below compare this upper-case form.
            entidad.Nombre = entidad.Nombre?.ToUpper();
            //comprobar que no exista un proceso mas con el mismo nombre
            if (Context.Procesosestrategicos.Any(x => x.Nombre == entidad.Nombre && x.Eliminado == false && x.Id != entidad.Id))
            {
                errores.Add("Ya existe un proceso estrategico con el mismo nombre");
            }
            if (string.IsNullOrWhiteSpace(entidad.Alcance))
            {
                errores.Add("No se ha especificado el alcance del proceso estratégico.");
            }
            if (Context.Procesosestrategicos.Any(x => x.Nombre == entidad.Nombre && entidad.Id != x.Id && x.Eliminado == false))
            {
                errores.Add("Ya existe un proceso estratégico con el mismo nombre.");
            }
           
            return errores.Count == 0;
        }
        public IEnumerable<Procesosestrategico> GetByIdUsuario(int usuario)
        {
            // Walks each uploaded evidence of the user up to its process and then its strategic
            // process. `Distinct` collapses repeats, so ten evidences under one strategic process
            // yield it once.
            List <Procesosestrategico> c= Context.Evidenciascargadas
                .Include(x => x.IdEvidenciaNavigation.IdProcesoNavigation.IdProcesoEstrategicoNavigation)
                .Where(x => x.Usuario == usuario && x.IdEvidenciaNavigation.Eliminado == false)
                .Select(x => x.IdEvidenciaNavigation.IdProcesoNavigation.IdProcesoEstrategicoNavigation)
                .Distinct()
                .ToList();
            // Sorting runs in memory on the already materialized list.
            return c.OrderBy(x => x.Nombre);

        }
        public IEnumerable<Procesosestrategico> GetByIdDepto(int depto)
        {   
            // Same path as `GetByIdUsuario`, but starting from responsibility rows of the
            // department, with no `Eliminado` filter.
            List <Procesosestrategico> c= Context.Responsables
                .Include(x => x.IdEvidenciaNavigation.IdProcesoNavigation)
                .Where(x => x.IdDepartamento == depto)
                .Select(x => x.IdEvidenciaNavigation.IdProcesoNavigation.IdProcesoEstrategicoNavigation)
                .Distinct()
                .ToList();
            return c.OrderBy(x => x.Nombre);
        }
        public IEnumerable<Procesosestrategico> GetAllProcesos()
        {
            return Context.Procesosestrategicos.Where(x=>x.Eliminado==false).OrderBy(x=>x.Nombre).ToList();
        }
        public Procesosestrategico GetPrimerProceso()
        {
            // Returns the record with the smallest `Id`, or null when the table is empty;
            // `Eliminado` is not checked here.
            return Context.Procesosestrategicos.OrderBy(x=>x.Id).FirstOrDefault();
        }
        public Procesosestrategico GetByProcesoEstrategico(int id)
        {
            return Context.Procesosestrategicos.FirstOrDefault(x => x.Id == id && x.Eliminado == false);
        }
        public Procesosestrategico GetByProcesoEstrategicoOperativos(int id)
        {
            return Context.Procesosestrategicos
                .Include(x => x.Procesooperativos)
                .FirstOrDefault(x => x.Id == id && x.Eliminado == false);
        }
        public Procesosestrategico GetProcesoEvidencias(int id)
        {
            // `Procesooperativos` is included twice because each `ThenInclude` branch needs its
            // own chain; together they load both evidences and procedures.
            return Context.Procesosestrategicos
                .Include(X => X.Procesooperativos)
                .ThenInclude(x => x.Evidencia)
                .Include(X => X.Procesooperativos)
                .ThenInclude(x => x.Procedimientos)
                .FirstOrDefault(x => x.Id == id && !x.Eliminado);
        }
        public IEnumerable<Procesooperativo> GetByProcesoOperativosXProcesoEstrategico(int id)
        {
            return Context.Procesooperativos.Where(x => x.IdProcesoEstrategico == id && x.Eliminado == false).ToList();
        }
        public IEnumerable<Evidencia> GetByEvidenciasXProceso(int id)
        {
            return Context.Evidencias.Where(x => x.IdProceso == id && x.Eliminado == false).ToList();
        }
        public IEnumerable<Procedimiento> GetByProcedimientosXProceso(int id)
        {
            return Context.Procedimientos.Where(x => x.IdProceso == id && x.Eliminado == false).ToList();
        }


    }
}
