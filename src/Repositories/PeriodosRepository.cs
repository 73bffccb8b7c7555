/*
 * Stores and validates periods and the non-working spans (Inhabile) inside them, and finds the
 * period that covers today. Period display names come from the first Configuraciones row, which is
 * read again on each access. Period queries skip rows flagged Eliminado, while Inhabile spans are
 * read without that filter. Each Inhabile change calls SaveChanges itself.
 */
using Microsoft.EntityFrameworkCore;
using SGI2.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SGI2.Repositories
{
    public class PeriodosRepository : Repository<Periodo>
    {
        public PeriodosRepository(sgidb3Context context) : base(context)
        {

        }
        /// <summary>
        /// Runs a query on every read and returns an empty string when no configuration row exists;
        /// NombrePeriodo2 behaves the same way for the second name.
        /// </summary>
        public string NombrePeriodo1
        {
            get
            {
                var configuracion = Context.Configuraciones.FirstOrDefault();
                if (configuracion == null)
                {
                    return string.Empty;
                }
                return configuracion.PrimerPeriodo;
            }
        }

        public string NombrePeriodo2
        {
            get
            {
                var configuracion = Context.Configuraciones.FirstOrDefault();
                if (configuracion == null)
                {
                    return string.Empty;
                }
                return configuracion.SegundoPeriodo;
            }
        }

        /// <summary>
        /// Only 1 and 2 are recognised: GetNombrePeriodo(2, 7) yields SegundoPeriodo followed by "
        /// 7", while 0 or 3 yield an empty string with no year.
        /// </summary>
        public string GetNombrePeriodo(int periodo, int año)
        {
            switch (periodo)
            {
                case 1:
                    return NombrePeriodo1 + " " + año.ToString();
                case 2:
                    return NombrePeriodo2 + " " + año.ToString();
                default:
                    return string.Empty;
            }
        }

        public override IEnumerable<Periodo> GetAll()
        {
            // Sorted by year ascending and, within a year, by Nombre descending.
            return Context.Periodos.Where(x => x.Eliminado == false).OrderBy(x => x.Año).ThenByDescending(x=>x.Nombre);
        }

        public IEnumerable<Inhabile> GetInhabilesByPeriodo(int periodo)
        {
            return Context.Inhabiles.Where(x => x.IdPeriodo == periodo).OrderBy(x => x.FechaInicio);
        }

        public IEnumerable<Periodo> GetPeriodoByIdUsuario(int usuario)
        {
            // Distinct runs in the database, and the sort then runs in memory on the materialised
            // list. Only periods in which this user loaded evidence appear.
            var periodos = Context.Evidenciascargadas.Include(x=>x.PeriodoNavigation).Where(x => x.Usuario == usuario && x.PeriodoNavigation.Eliminado == false).Select(x=>x.PeriodoNavigation).Distinct().ToList();
            var lista = periodos.OrderBy(x => x.Año).ThenByDescending(x => x.Nombre);
            return lista;
        }


        public int GetIdPeriodoActivo()
        {
            // Both bounds are inclusive. When no period covers today, FirstOrDefault on the
            // projected ids yields 0, not null.
            var periodo = Context.Periodos.Where(x => DateTime.Now.Date >= x.Inicio && DateTime.Now.Date <= x.Final && x.Eliminado == false).Select(x => x.Id).FirstOrDefault();
            return periodo;
        }

        public Periodo GetPeriodoActivo()
        {
            // Uses the same filter as GetIdPeriodoActivo, but returns the entity, or null when
            // none matches.
            var periodo = Context.Periodos.Where(x => DateTime.Now.Date >= x.Inicio && DateTime.Now.Date <= x.Final && x.Eliminado == false).FirstOrDefault();
            return periodo;
        }

        public override bool Validate(Periodo entidad, out List<string> errores)
        {
            errores = new List<string>();
            if (string.IsNullOrWhiteSpace(entidad.Nombre))
                errores.Add("No se ha especificado el nombre del período");
            // This is checked against the current clock, so saving an existing period whose Año is
            // before the current year fails.
            if (entidad.Año < DateTime.Now.Year)
                errores.Add("El año debe ser mayor o igual al año actual");
            if (entidad.Final <= entidad.Inicio)
                errores.Add("La fecha final debe ser mayor a la fecha de inicio");
            // Strict overlap test that ignores the entity's own row. An existing span from day 10
            // to day 20 clashes with a new one from day 15 to 25. It does not clash with one from
            // day 20 to 30, because 20 > 20 is false.
            if (Context.Periodos.Any(x => x.Eliminado == false && x.Inicio < entidad.Final && x.Final > entidad.Inicio && entidad.Id != x.Id))
                errores.Add("Verifique las fechas, alguna ya se encuentra registrada en otro período");
            // Both tolerances accept 0 through 30 inclusive.
            if (entidad.ToleranciaAutorizacionDias < 0 || entidad.ToleranciaAutorizacionDias > 30)
            {
                errores.Add("La tolerancia para la autorización no debe ser menor a cero ni mayor a 30 días");
            }
            if (entidad.ToleranciaCargaDias < 0 || entidad.ToleranciaCargaDias > 30)
            {
                errores.Add("La tolerancia para la carga no debe ser menor a cero ni mayor a 30 días");
            }
            return errores.Count == 0;
        }

        /// <summary>
        /// Returns an empty list when there is no configuration. Otherwise it returns exactly two
        /// names, and index 0 matches period 1 in GetNombrePeriodo.
        /// </summary>
        public List<string> GetNombresPeriodo()
        {
            var lista = new List<string>();
            ConfiguracionRepository configuracionRepository = new ConfiguracionRepository(Context);
            var data = configuracionRepository.GetFirst();
            if (data != null)
            {
                lista.Add(data.PrimerPeriodo);
                lista.Add(data.SegundoPeriodo);
            }
            return lista;
        }

        /// <summary>
        /// Saves at once, so any other changes pending on the shared context are committed in the
        /// same call.
        /// </summary>
        public void Insert(Inhabile i)
        {
            Context.Add(i);
            Context.SaveChanges();
        }

        public void Update(Inhabile i)
        {
            Context.Update(i);
            Context.SaveChanges();
        }

        public void Delete(Inhabile i)
        {
            Context.Remove(i);
            Context.SaveChanges();
        }

        public Inhabile GetInhabil(int id)
        {
            return Context.Inhabiles.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// This overload takes an Inhabile, not a Periodo. When the period is missing it returns at
        /// once, so no date errors are reported.
        /// </summary>
        public bool Validate(Inhabile entidad, out List<string> errores)
        {
            errores = new List<string>();
            if (string.IsNullOrWhiteSpace(entidad.Descripcion))
                errores.Add("Escriba la descripción del periodo inhabil.");
            var periodo = GetById(entidad.IdPeriodo);
            if (periodo == null)
            {
                errores.Add("No existe el periodo especificado.");
                return false;
            }
            // Dates are compared without their time part, and all bounds are inclusive. A span on
            // the period's first or last day passes, and a one-day span whose start equals its end
            // is accepted.
            if (entidad.FechaInicio.Date < periodo.Inicio.Date)
                errores.Add("La fecha de inicio especificada está fuera de las fechas del periodo.");
            if (entidad.FechaTermino.Date < periodo.Inicio.Date)
                errores.Add("La fecha de termino especificado está fuera de las fechas del periodo.");
            if (entidad.FechaInicio.Date > periodo.Final.Date)
                errores.Add("La fecha de inicio especificada está fuera de las fechas del periodo.");
            if (entidad.FechaTermino.Date > periodo.Final.Date)
                errores.Add("La fecha de termino especificado está fuera de las fechas del periodo.");
            if (entidad.FechaInicio.Date > entidad.FechaTermino.Date)
                errores.Add("La fecha de inicio no debe ser posterior a la fecha de termino.");
            return errores.Count == 0;
        }
    }
}
