/*
 * One evidence, given by process and evidence names plus its id, paired with a list of
 * departments. Each department's Responsable flag marks whether it is assigned to that evidence.
 */
using System.Collections.Generic;

namespace SGI2.Models.ViewModels
{
    public class AsignarResponsablesViewModel
    {
        public string Proceso { get; set; }
        public string Evidencia { get; set; }
        public int IdEvidencia { get; set; }

        public List<DepartamentoResponsableViewModel> Departamentos { get; set; }
    }

    public class DepartamentoResponsableViewModel
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
        public bool Responsable { get; set; }
    }
}
