/*
 * Builds a per-user compliance report for one period, turning each loaded evidence into an
 * EvidenciaCumplimiento. Its delivery and authorization dates come from the evidence's status
 * history, and its score depends on a tolerance deadline. Deadlines count working days, skipping
 * weekends and the period's non-working dates. GetInhabiles loads those dates into the inhabiles
 * field from the memory cache or the database, and IsHoliday reads that field, so GetInhabiles
 * must run before GetFechaTolerancia or DiasDelPeriodo. Department keys and deadlines are also
 * memoized in per-instance dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using SGI2.Models;
using SGI2.Models.Cumplimiento;

namespace SGI2.Repositories
{
    public class ReportesCumplimiento
    {
        public sgidb3Context Context { get; }
        public IMemoryCache MemoryCache { get; }

        /// <summary>
        /// Department id to Clave, filled lazily by GetNombreDepto for this instance's lifetime.
        /// </summary>
        private Dictionary<int, string> deptos = new Dictionary<int, string>();
        /// <summary>
        /// Keyed by the start date alone, so a later call for the same date returns the deadline
        /// stored first, whatever tolerancia it passes.
        /// </summary>
        private Dictionary<DateTime, DateTime> tolerancias = new Dictionary<DateTime, DateTime>();

        public ReportesCumplimiento(sgidb3Context context, IMemoryCache memoryCache)
        {
            this.Context = context;
            MemoryCache = memoryCache;
        }

        private string GetNombreDepto(int id)
        {
            if (!deptos.ContainsKey(id))
            {
                // A missing department stores and returns null, so it is not queried again.
                deptos[id] = Context.Departamentos.Where(x => x.Id == id).Select(x => x.Clave).FirstOrDefault();
            }
            return deptos[id];
        }
        public List<EvidenciaCumplimiento> GetByUsuarioPeriodo(int idusuario, int periodo)
        {
            GetInhabiles(periodo);
            Periodo? pr = Context.Periodos.Where(x => x.Id == periodo).FirstOrDefault();

            List<EvidenciaCumplimiento> evidencias = new List<EvidenciaCumplimiento>();

            // The period must exist; a missing one makes the pr.Inicio access throw.
            int DiasPeriodo = DiasDelPeriodo(pr.Inicio, pr.Final, pr.Id);
                  
            // The projection copies only the listed columns; IdDeptoAsigno.Value below throws if a
            // row has no assigning department.
            List<Evidenciascargada> eCs = Context.Evidenciascargadas.Include(x=>x.IdDeptoAsignoNavigation).Where(x => x.Periodo == periodo && x.Usuario == idusuario).Select(x=> new Evidenciascargada{Id = x.Id,IdEvidencia = x.IdEvidencia, Descripcion = x.Descripcion, IdDeptoAsigno = x.IdDeptoAsigno, Estado = x.Estado, FechaProgramada = x.FechaProgramada, Llave = x.Llave}).ToList();
            // All history for the user's period is loaded once, without PorCargar entries, and
            // ordered by Id so the LastOrDefault and TakeWhile calls below follow insertion order.
            List<Evidenciahistorial> evd = Context.Evidenciahistorials.Where(x=>x.IdEvidenciaNavigation.Periodo == periodo && x.IdEvidenciaNavigation.Usuario== idusuario && x.Estado != Estados.PorCargar ).OrderBy(x => x.Id).ToList();
            foreach (var e in eCs)
            {
                EvidenciaCumplimiento ec = new EvidenciaCumplimiento
                {
                    Periodo = periodo,
                    IdUsuario = idusuario,
                    Descripcion = e.Descripcion,
                    Estados = e.Estado,
                    FechaProgramada = e.FechaProgramada,
                    IdDepartamento = e.IdDeptoAsigno.Value,
                    IdDocumento = e.Id,
                    IdEvidencia = e.IdEvidencia,
                    Responsable = GetNombreDepto(e.IdDeptoAsigno.Value),
                    Llave = e.Llave

                };

                if (ec.Estados == Estados.Autorizado)
                {
                    // The history is read in stored order; delivery is the last PorRevisar before
                    // the first rejection, otherwise the last one overall.
                    IEnumerable<Evidenciahistorial> cambios = evd.Where(x=> x.IdEvidencia == ec.IdDocumento);
                    ec.FechaAutorizacion = cambios.Where(x => x.Estado == Estados.Autorizado).Select(x => x.Fecha).LastOrDefault();
                    Evidenciahistorial? ev = cambios.FirstOrDefault(x => x.Estado == Estados.NoAutorizado);
                    if(ev!= null){
                        // Example: PorRevisar a, PorRevisar b, NoAutorizado, PorRevisar c,
                        // Autorizado gives b.
                        ec.FechaEntrega = cambios.TakeWhile(x => x.Estado != Estados.NoAutorizado).Where(x => x.Estado == Estados.PorRevisar).Select(x => x.Fecha).LastOrDefault();
                    }else{
                        ec.FechaEntrega = cambios.Where(x => x.Estado == Estados.PorRevisar).Select(x => x.Fecha).LastOrDefault();
                    }

                }

                var FechaLimiteTolerancia = GetFechaTolerancia(ec.FechaProgramada, pr.ToleranciaCargaDias);
                // Scoring starts only once the deadline day is fully past; before that Porcentaje
                // keeps its default. Only Autorizado items get a FechaEntrega, so items in other
                // states score 0 after the deadline, or null while PorRevisar.
                if (FechaLimiteTolerancia < DateTime.Now.Date)
                {
                    if (!ec.FechaEntrega.HasValue && ec.Estados == Estados.PorRevisar)
                    {
                        ec.Porcentaje = null;
                    }
                    else if (!ec.FechaEntrega.HasValue)
                    {
                        ec.Porcentaje = 0;
                    }
                    else
                    {
                        if (ec.FechaEntrega.Value.Date > pr.Final)
                        {
                            ec.Porcentaje = 0;
                        }
                        else
                        {
                            if (ec.FechaEntrega.Value.Date <= FechaLimiteTolerancia)
                            {
                                ec.Porcentaje = 1;
                            }
                            else
                            {
                                // Late delivery loses a share per day. With 100 period days and
                                // delivery 10 days after the deadline, the score is (100 - 10) /
                                // 100 = 0.9, and 100 or more days late gives 0.
                                int DiasEntregados = ec.FechaEntrega.Value.Date.Subtract(FechaLimiteTolerancia.Date).Days;
                                int Dias = DiasPeriodo - DiasEntregados;
                                ec.Porcentaje = Dias > 0 ? (double)Dias / DiasPeriodo : 0;
                                if (ec.Porcentaje < 0)
                                {
                                    ec.Porcentaje = 0;
                                }
                            }
                        }
                    }

                }
                evidencias.Add(ec);
            }
            return evidencias;

        }


        /// <summary>
        /// Walks forward from the day after date, counting down tolerancia only on working days, so
        /// tolerancia 0 keeps date itself.
        /// </summary>
        public DateTime GetFechaTolerancia(DateTime date, int tolerancia)
        {
            date = date.Date;
            if (!tolerancias.ContainsKey(date))
            {
                DateTime d = date;
                while (tolerancia != 0)
                {
                    d = d.AddDays(1);
                    if (d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday && !IsHoliday(d))
                    {
                        tolerancia--;
                    }
                }
                // Then pushes the deadline over any following non-working days: a Friday deadline
                // followed by a weekend becomes Sunday, since Monday is the next working day.
                var next = d.AddDays(1);
                while (next.DayOfWeek == DayOfWeek.Saturday || next.DayOfWeek == DayOfWeek.Sunday || IsHoliday(next))
                {
                    d = d.AddDays(1);
                    next = d.AddDays(1);
                }
                tolerancias[date] = d;
            }
            return tolerancias[date];
        }



        public int DiasDelPeriodo(DateTime startDate, DateTime endDate, int periodo)
        {
            // A cached count is returned as is; otherwise the count comes from the stored period's
            // own Inicio and Final, and a missing period gives 0.
            int? dias = MemoryCache.Get<int?>($"DiasPeriodo{periodo}");
            if (!dias.HasValue)
            {
                Periodo? p = Context.Periodos.Where(x => x.Id == periodo).FirstOrDefault();
                if(p==null){
                    return 0;
                }
                // Counts every day of the inclusive range that is not in inhabiles, so weekends
                // are counted; ten days with two holiday dates give 8.
                return 
                Enumerable.Range(0, (p.Final - p.Inicio).Days + 1)
                                .Select(d => p.Inicio.AddDays(d))
                                .Count(date => !(IsHoliday(date)));
            }
            else
            {
                return (int)dias;
            }
        }

        private List<DateTime>? inhabiles = null;
        private bool IsHoliday(DateTime newDate)
        {
            // Compares the date part only, matching the midnight dates stored by GetInhabiles.
            return inhabiles.Contains(newDate.Date);
        }

    

        private void GetInhabiles(int periodo)
        {
            // The cached list is shared with other instances reporting on the same period.
            inhabiles = MemoryCache.Get<List<DateTime>?>($"Holidays{periodo}");

            if (inhabiles == null)
            {
                inhabiles = new List<DateTime>();
                IQueryable<Inhabile>? consulta = Context.Inhabiles.Where(x => x.IdPeriodo == periodo);

                foreach (var periodoInhabil in consulta)
                {
                    // Each inclusive range expands to one entry per day; overlapping ranges leave
                    // duplicate dates.
                    var start = periodoInhabil.FechaInicio.Date;
                    while (start <= periodoInhabil.FechaTermino.Date)
                    {
                        inhabiles.Add(start);
                        start = start.AddDays(1);
                    }
                    inhabiles.Sort();
                }
                // Entries expire ten minutes after being stored, after which the next report
                // reloads them from the database.
                MemoryCache.Set($"Holidays{periodo}", inhabiles, TimeSpan.FromMinutes(10));
            }

        }

    }
}
