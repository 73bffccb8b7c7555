/*
 * Department index model. It holds the chosen period and department with their option lists, and a
 * dictionary that groups evidence summaries under each Procesooperativo.
 */
using System.Collections.Generic;

namespace SGI2.Models.ViewModels
{
    public class MainDeptoIndexViewModel
    {
        public int Periodo { get; set; }
        public IEnumerable<Periodo> Periodos { get; set; }
        public int IdDepto { get; set; }
        public IEnumerable<Departamento> Departamentos { get; set; }
        /// <summary>
        /// Keyed by the Procesooperativo object itself, so lookups depend on how that type compares
        /// for equality.
        /// </summary>
        public Dictionary<Procesooperativo, List<MainDeptoIndexEvidenciaViewModel>> Evidencias { get; set; }
    }

    public class MainDeptoIndexEvidenciaViewModel
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
        /// <summary>
        /// Count kept as an int, while Autorizado below is text.
        /// </summary>
        public int PorRevisar { get; set; }
        public string Autorizado { get; set; }
    }
}
