/*
 * Pairs a Periodo being edited with the candidate names offered for it.
 */
using System.Collections.Generic;

namespace SGI2.Models.ViewModels
{
    public class PeriodosViewModel
    {
        public Periodo Periodo { get; set; }
        public IEnumerable<string> NombresPeriodo { get; set; }
    }
}
