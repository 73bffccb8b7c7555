/*
 * Queries evidences by their responsible departments and by uploads in a period, and manages
 * responsibility links. Its insert and delete only stage changes in the context, so the caller
 * must call Save afterwards to apply several link edits together.
 */
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using SGI2.Models;

namespace SGI2.Repositories
{
    public class ResponsablesRepository : Repository<Responsable>
    {
        public ResponsablesRepository(sgidb3Context context) : base(context) { }
        public IEnumerable<Evidencia> GetEvidenciasByDeptos(int iddepto, int idprocE)
        {
            // Distinct removes the repeats that appear when one evidence is reached through
            // several responsibility rows of the same department.
            return Context.Responsables.Include(x => x.IdEvidenciaNavigation).ThenInclude(x => x.IdProcesoNavigation).Where(x => x.IdDepartamento == iddepto && x.IdEvidenciaNavigation.IdProcesoNavigation.IdProcesoEstrategico == idprocE).Select(x => x.IdEvidenciaNavigation).Distinct();
        }

        /// <summary>
        /// Combines two sources: evidences the department is responsible for that are not deleted
        /// and were modified on or before the period's start, plus evidences uploaded in that
        /// period where the department uploaded or assigned them. An unknown period id gives an
        /// empty list.
        /// </summary>
        public IEnumerable<Evidencia> GetEvidenciaByDepto(int iddepto, int periodo)
        {
            Periodo pd = Context.Periodos.FirstOrDefault(x => x.Id == periodo);
            if (pd == null)
                return new List<Evidencia>();
            List<Evidencia> r1 = Context.Responsables.Include(x => x.IdEvidenciaNavigation).ThenInclude(x => x.IdProcesoNavigation).ThenInclude(x => x.IdProcesoEstrategicoNavigation).Where(x => x.IdEvidenciaNavigation.Eliminado == false && x.IdDepartamento == iddepto && x.IdEvidenciaNavigation.FechaModificacion <= pd.Inicio).Select(x => x.IdEvidenciaNavigation).ToList();
            List<Evidencia> r2 = Context.Evidenciascargadas.Include(x => x.IdEvidenciaNavigation).ThenInclude(x => x.IdProcesoNavigation).ThenInclude(x => x.IdProcesoEstrategicoNavigation).Where(x => x.Periodo == periodo && (x.Departamento == iddepto || x.IdDeptoAsigno == iddepto)).Select(x => x.IdEvidenciaNavigation).ToList();
            // Union drops repeats by object equality; it relies on the one context returning the
            // same tracked instance for the same key in both queries.
            return r1.Union(r2);
        }

        public IEnumerable<Evidencia> GetEvidencias() => Context.Evidencias.Include(x => x.IdProcesoNavigation)
            .Include(x => x.IdProcesoNavigation.IdProcesoEstrategicoNavigation)
            .Include(x => x.Responsables.Where(y => y.IdDepartamentoNavigation.Eliminado == false)).ThenInclude(x => x.IdDepartamentoNavigation)
            .Where(x => x.Eliminado == false);

        public Evidencia GetEvidencia(int idEvidencia) => Context.Evidencias
            .Include(x => x.IdProcesoNavigation).ThenInclude(x => x.IdProcesoEstrategicoNavigation)
            .Include(x => x.Responsables).ThenInclude(x => x.IdDepartamentoNavigation)
            .Where(x => x.Id == idEvidencia).FirstOrDefault();

        public IEnumerable<Responsable> GetResponsablesByEvidencia(int idEvidencia) => Context.Responsables
            .Where(x => x.IdEvidencia == idEvidencia);

        /// <summary>
        /// Unlike the base version, this does not save, so a batch of responsibility changes can be
        /// stored with one Save call.
        /// </summary>
        public override void Insert(Responsable entidad)
        {
            Context.Add(entidad);
        }

        public override void Delete(Responsable entidad)
        {
            Context.Remove(entidad);
        }
    }
}
