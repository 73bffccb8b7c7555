/*
 * A named period of a given year, with its start and end, tolerance day counts for uploading and
 * for authorising, and a soft-delete flag. It owns the uploads and non-working spans of that
 * period.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace SGI2.Models
{
    public class Periodo
    {
        public Periodo()
        {
            Evidenciascargada = new HashSet<Evidenciascargada>();
            Inhabiles = new HashSet<Inhabile>();
        }

        public int Id { get; set; }
        public string Nombre { get; set; }
        public int Año { get; set; }
        /// <summary>
        /// Evidence assignments whose modification date is later than this value are left out of
        /// that period's list in GetEvidenciaByDepto.
        /// </summary>
        public DateTime Inicio { get; set; }
        public DateTime Final { get; set; }
        public int ToleranciaCargaDias { get; set; }
        public int ToleranciaAutorizacionDias { get; set; }
        public bool Eliminado { get; set; }

        public virtual ICollection<Evidenciascargada> Evidenciascargada { get; set; }
        public virtual ICollection<Inhabile> Inhabiles { get; set; }

        /// <summary>
        /// Joins name and year with one space, e.g. Nombre "A" and Año 5 give "A 5"; a null Nombre
        /// yields " 5".
        /// </summary>
        public string NombreCompleto { get { return string.Format("{0} {1}", Nombre, Año); } }
    }
}
