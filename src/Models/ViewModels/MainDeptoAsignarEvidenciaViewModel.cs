/*
 * Form model for assigning evidence: department, evidence and period ids, plus evidence entries
 * (description and optional date) and user strings.
 */
using System;
using System.Collections.Generic;

namespace SGI2.Models.ViewModels
{
    public class MainDeptoAsignarEvidenciaViewModel
    {
        public int Departamento { get; set; }
        public int Evidencia { get; set; }
        public int Periodo { get; set; }
        public List<EvidenciaAsignarViewModel> Evidencias { get; set; }
        /// <summary>
        /// Users are plain strings, not ids or Usuario objects.
        /// </summary>
        public List<string> Usuarios { get; set; }
    }

    public class EvidenciaAsignarViewModel
    {
        public string Descripcion { get; set; }
        public DateTime? Fecha { get; set; }
    }
}
