/*
 * Reads evidence records with their operative and strategic process names for views, and validates
 * an evidence before it is saved. The view-model builders and GetEvidenciaById skip rows flagged
 * Eliminado and take names from eagerly loaded navigations. Validate reuses
 * GetEvidenciasProcesoOperativo to find descriptions already used in the same process.
 */
using Microsoft.EntityFrameworkCore;
using SGI2.Models;
using SGI2.Models.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace SGI2.Repositories
{
    public class EvidenciasRepository : Repository<Evidencia>
    {
        public EvidenciasRepository(sgidb3Context context) : base(context)
        {
        }

        /// <summary>
        /// Takes an operative process id, not an evidence id. When the process is missing or
        /// flagged Eliminado, every field of the view model keeps its default. The Include has no
        /// filter, so Evidencias holds each related row whatever its Eliminado flag.
        /// </summary>
        public EvidenciasViewModel GetEvidenciasViewModel(int id)
        {
            var viewmodel = new EvidenciasViewModel();
            var procesooperativo = Context.Procesooperativos
                .Include(x => x.Evidencia)
                .Include(x => x.IdProcesoEstrategicoNavigation)
                .FirstOrDefault(x => x.Id == id && x.Eliminado == false);
            if (procesooperativo != null)
            {
                viewmodel.NombreProcesoEstratégico = procesooperativo.IdProcesoEstrategicoNavigation.Nombre;
                viewmodel.idProcesoOperativo = procesooperativo.Id;
                viewmodel.NombreProcesoOperativo = procesooperativo.Proceso;
                viewmodel.Evidencias = procesooperativo.Evidencia;
            }
            return viewmodel;
        }
        /// <summary>
        /// Takes an evidence id. On a miss it returns the view model with Evidencia null and the
        /// name fields unset, so callers should test Evidencia first.
        /// </summary>
        public EvidenciasViewModel GetEvidenciaViewModel(int id)
        {
            var viewmodel = new EvidenciasViewModel();
            viewmodel.Evidencia = Context.Evidencias
                .Include(x => x.IdProcesoNavigation)
                .ThenInclude(x => x.IdProcesoEstrategicoNavigation)
                .FirstOrDefault(x => x.Id == id && x.Eliminado == false);
            if (viewmodel.Evidencia == null)
                return viewmodel;
            viewmodel.idProcesoOperativo = viewmodel.Evidencia.IdProceso;
            viewmodel.NombreProcesoOperativo = viewmodel.Evidencia.IdProcesoNavigation.Proceso;
            viewmodel.NombreProcesoEstratégico = viewmodel.Evidencia.IdProcesoNavigation.IdProcesoEstrategicoNavigation.Nombre;
            return viewmodel;
        }

        /// <summary>
        /// Returns the query itself, not a list, so each enumeration runs it again against the
        /// database.
        /// </summary>
        public IEnumerable<Evidencia> GetEvidenciasProcesoOperativo(int id)
        {
            var evidencias = Context.Evidencias
                .Include(x => x.IdProcesoNavigation)
                .Include(x => x.IdProcesoNavigation.IdProcesoEstrategicoNavigation)
                .Where(x => x.IdProceso == id && x.Eliminado == false);
            return evidencias;
        }
        public Evidencia GetEvidenciaById(int id)
        {
            var evidencias = Context.Evidencias
                .Include(x => x.IdProcesoNavigation)
                .ThenInclude(x => x.IdProcesoEstrategicoNavigation)
                .FirstOrDefault(x => x.Id == id && x.Eliminado == false);
            return evidencias;
        }

        public override bool Validate(Evidencia entidad, out List<string> errores)
        {
            errores = new List<string>();
            if (string.IsNullOrWhiteSpace(entidad.Descripcion))
                errores.Add("No se ha especificado la descripción de la evidencia");
            var evidencias = GetEvidenciasProcesoOperativo(entidad.IdProceso);
            // Skipping the row with the same Id lets an existing evidence be saved again with its
            // own description. Both errors can be reported together.
            if (evidencias.Any(x => x.Descripcion == entidad.Descripcion && x.Id != entidad.Id))
                errores.Add("La evidencia ya se encuentra registrada en este proceso operativo");
            return errores.Count == 0;
        }
    }
}
