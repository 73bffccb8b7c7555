/*
 * Pairs a Usuario being edited with the departments offered for IdDepartamento.
 */
using System.Collections.Generic;

namespace SGI2.Models.ViewModels
{
    public class UserViewModel
    {
        public Usuario Usuario { get; set; }
        public IEnumerable<Departamento> Departamentos { get; set; }
    }
}
