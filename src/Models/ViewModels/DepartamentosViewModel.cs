/*
 * Pairs a single Departamento being edited or added with a list of departments.
 */
using System.Collections.Generic;

namespace SGI2.Models.ViewModels
{
    public class DepartamentosViewModel
    {
        public Departamento Departamento { get; set; }
        public IEnumerable<Departamento> Departamentos { get; set; }
    }
}
