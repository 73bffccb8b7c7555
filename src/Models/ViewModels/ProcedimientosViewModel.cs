/*
 * Procedure page model for one operational process: parent names and id, the existing procedures,
 * and one procedure to add or edit.
 */
using System.Collections.Generic;

namespace SGI2.Models.ViewModels
{
    public class ProcedimientosViewModel
    {
        public string NombreProcesoEstrategico { get; set; }
        public int IdProcesoOperativo { get; set; }
        public string NombreProcesoOperativo { get; set; }
        public IEnumerable<Procedimiento> Procedimientos { get; set; }
        public Procedimiento Procedimiento { get; set; }
    }
}
