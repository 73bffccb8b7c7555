/*
 * Models for browsing processes. They cover strategic processes with their operational ones, an
 * operational process with its inputs, outputs, procedures and evidences, and slim id and text
 * rows for those lists.
 */
using System.Collections.Generic;

namespace SGI2.Models.ViewModels
{
    public class HomeProcesosEstrategicosViewModel
    {
        public IEnumerable<Procesosestrategico> ProcesosEstrategicos { get; set; }
        public Procesosestrategico ProcesoEstrategico { get; set; }
    }

    /// <summary>
    /// ProcEst is the selected strategic process id; ProcesoOperativo is a collection despite its
    /// singular name.
    /// </summary>
    public class ProcesosEstrategicosViewModel
    {
        public int ProcEst { get; set; }
        public string Alcance { get; set; }
        public IEnumerable<Procesosestrategico> ProcesosEstrategicos { get; set; }
        public IEnumerable<Procesooperativo> ProcesoOperativo { get; set; }
    }

    /// <summary>
    /// Entrada, Proceso and Salida are plain text; the procedure and evidence lists reuse
    /// InformacionViewModel.
    /// </summary>
    public class ProcesoOperativoViewModel
    {
        public int Id { get; set; }
        public string Entrada { get; set; }
        public string Proceso { get; set; }
        public string Salida { get; set; }
        public IEnumerable<InformacionViewModel> ListaProcedimientos { get; set; }
        public IEnumerable<InformacionViewModel> ListaEvidencias { get; set; }
    }

    /// <summary>
    /// Shared row type; a procedure list presumably fills Documento and an evidence list Evidencia,
    /// and this type does not enforce it.
    /// </summary>
    public class InformacionViewModel
    {
        public int Id { get; set; }
        public string Documento { get; set; }
        public string Evidencia { get; set; }
    }

    /// <summary>
    /// One strategic process with its operational processes, for grouped display.
    /// </summary>
    public class ProcesoEstategicoConOperativosViewModel
    {
        public int IdProcEst { get; set; }
        public string NombreProcEst { get; set; }
        public IEnumerable<Procesooperativo> ProcesosOperativos { get; set; }
    }
}
