/*
 * Lists the evidences a user has loaded in one period, without repeats, by reading that user's
 * Evidenciascargadas rows for the period and projecting each row to its evidence.
 */
using Microsoft.EntityFrameworkCore;
using SGI2.Models;
using System.Collections.Generic;
using System.Linq;

namespace SGI2.Repositories
{
    public class HistorialRepository
    {
        public sgidb3Context Context { get; set; }
        public HistorialRepository(sgidb3Context context)
        {
            Context = context;
        }
        public IEnumerable<Evidencia> GetByUsuarioPeriodo(int usuario, int periodo)
        {
            return Context.Evidenciascargadas.Include(x => x.IdEvidenciaNavigation).Where(x => x.Usuario == usuario && x.Periodo == periodo).Select(x => x.IdEvidenciaNavigation).Distinct(); ;
        }
    }
}
