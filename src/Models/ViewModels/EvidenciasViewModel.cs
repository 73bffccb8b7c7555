/*
 * Models for the evidence pages of one operational process. Both carry the parent strategic
 * process name and the operational id and name. EvidenciasViewModel adds the existing list and one
 * item, and AgregaEvidenciaViewModel holds only the item.
 */
using System.Collections.Generic;

namespace SGI2.Models.ViewModels
{
    public class EvidenciasViewModel
    {
        public string NombreProcesoEstratégico { get; set; }
        public int idProcesoOperativo { get; set; }
        public string NombreProcesoOperativo { get; set; }
        public IEnumerable<Evidencia> Evidencias { get; set; }
        public Evidencia Evidencia { get; set; }
    }

    /// <summary>
    /// Same header fields as EvidenciasViewModel but without the list.
    /// </summary>
    public class AgregaEvidenciaViewModel
    {
        public string NombreProcesoEstratégico { get; set; }
        public int idProcesoOperativo { get; set; }
        public string NombreProcesoOperativo { get; set; }
        public Evidencia Evidencia { get; set; }
    }
}
