/*
 * A span of non-working days, from start to end date, that belongs to one period.
 */
using System;

#nullable disable

namespace SGI2.Models
{
    public class Inhabile
    {
        public int Id { get; set; }
        public DateTime FechaInicio { get; set; }
        public DateTime FechaTermino { get; set; }
        public string Descripcion { get; set; }
        public int IdPeriodo { get; set; }

        public virtual Periodo IdPeriodoNavigation { get; set; }
    }
}
