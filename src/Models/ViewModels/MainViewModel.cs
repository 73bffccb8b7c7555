/*
 * Models for the main overview. Operational processes each hold evidence details, and each detail
 * holds documents. The detail's three methods turn its Documents into display strings: a loaded
 * count, an authorized share of overdue documents, and an on-time share.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SGI2.Models.ViewModels
{
    public class MainViewModel
    {
        public IEnumerable<Periodo> Periodos { get; set; }
        public IEnumerable<Procesosestrategico> ProcesosEstrategicos { get; set; }
        public int Periodo { get; set; }
        public int? ProcEst { get; set; }
        public int? Usuario { get; set; }
        public IEnumerable<EvidenciaCargadaViewModel> EvidenciasCargadas { get; set; }
    }

    public class EvidenciaCargadaViewModel
    {
        public string ProcesoOperativo { get; set; }
        public string Entrada { get; set; }
        public IEnumerable<EvidenciaDetallesViewModel> Evidencias { get; set; }
    }

    public class EvidenciaDetallesViewModel
    {
        public int IdEvidencia { get; set; }
        public string NombreEvidencia { get; set; }
        public double Autorizado { get; set; }
        public IEnumerable<DocumentosViewModel> Documentos { get; set; }

        /// <summary>
        /// Counts documents whose Estado differs from Estados.PorCargar against all documents; for
        /// example 5 documents, 2 still PorCargar, gives "3 de 5". Documents must be set before
        /// this call.
        /// </summary>
        public string TotalCargados()
        {
            return $"{Documentos.Where(x => x.Estado != Estados.PorCargar).Count()} de {Documentos.Count()}";
        }

        /// <summary>
        /// Only documents whose Fecha is before today's date count, so a document due today is not
        /// yet included.
        /// </summary>
        public string PorcentajeAutorizado()
        {
            var temp = Documentos.Where(x => x.Fecha < DateTime.Now.Date);

            // No overdue documents returns a label rather than a percentage, which also avoids
            // dividing by zero.
            if (temp.Count() == 0)
            {
                return "No vencidos";
            }

            var aprobados = temp.Where(x => x.Estado == Estados.Autorizado).Count();
            // The cast to double stops integer division; for example 3 authorized of 4 overdue
            // gives 0.75, which "P" formats as 75 percent in the current culture's style.
            double porcentaje = (double)aprobados / temp.Count();

            return porcentaje.ToString("P");
        }

        /// <summary>
        /// Like PorcentajeAutorizado, but a document counts only if it is authorized and was also
        /// loaded on or before its Fecha.
        /// </summary>
        public string Cumplimiento()
        {
            var temp = Documentos.Where(x => x.Fecha < DateTime.Now.Date);

            if (temp.Count() == 0)
            {
                return " - ";
            }

            // A null FechaCarga makes the comparison false, so such a document is never counted.
            // For example, 4 overdue with 3 authorized, one of them loaded late, gives 2/4, which
            // is 50 percent.
            var aprobados = temp.Where(x => x.Estado == Estados.Autorizado && x.FechaCarga <= x.Fecha).Count();
            double porcentaje = (double)aprobados / temp.Count();

            return porcentaje.ToString("P");
        }
    }

    public class DocumentosViewModel
    {
        public int Id { get; set; }
        public string Descripcion { get; set; }
        public string Responsable { get; set; }
        public DateTime Fecha { get; set; }
        /// <summary>
        /// Nullable, so a document may have no state.
        /// </summary>
        public string? Estado { get; set; }
        public int Usuario { get; set; }
        public string URL { get; set; }
        public string Llave { get; set; }
        public DateTime? FechaCarga { get; set; }
    }
}
