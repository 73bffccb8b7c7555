/*
 * Detail page of one evidence within a department and period. It carries the evidence and its
 * operational and strategic process names, the loaded Evidenciascargada records, and slim user and
 * department lists.
 */
using System.Collections.Generic;

namespace SGI2.Models.ViewModels
{
    public class MainDeptoEvidenciaViewModel
    {
        public int IdDepto { get; set; }
        public int IdEvidencia { get; set; }
        public int Periodo { get; set; }
        public string Evidencia { get; set; }
        public string ProcesoOperativo { get; set; }
        public string ProcesoEstrategico { get; set; }
        public IEnumerable<Evidenciascargada> Evidencias { get; set; }
        public IEnumerable<UsuarioEvidenciaViewModel> Usuarios { get; set; }
        public IEnumerable<DepartamentoEvidenciaViewModel> Departamentos { get; set; }
    }

    /// <summary>
    /// Flattened user row: id plus user and department names as text, so a view can show it without
    /// loading navigation properties.
    /// </summary>
    public class UsuarioEvidenciaViewModel
    {
        public int Id { get; set; }
        public string Usuario { get; set; }
        public string Departamento { get; set; }
    }

    /// <summary>
    /// Id and name only, enough for a selector.
    /// </summary>
    public class DepartamentoEvidenciaViewModel
    {
        public int Id { get; set; }
        public string Departamento { get; set; }
    }
}
