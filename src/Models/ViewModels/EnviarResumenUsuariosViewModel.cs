/*
 * Summary data for users. A user view holds a name, an email and pending items. A list view groups
 * items under a process name, and each item holds only a description and a due date.
 */
using System.Collections.Generic;

namespace SGI2.Models.ViewModels
{
    public class EnviarResumenUsuarioListaViewModel
    {
        public string Proceso { get; set; }
        public IEnumerable<EnviarResumenUsuarioEvidenciaViewModel> Evidencias { get; set; }
    }

    public class EnviarResumenUsuarioViewModel
    {
        public string NombreUsuario { get; set; }
        public string CorreoElectronico { get; set; }
        public IEnumerable<EnviarResumenUsuarioEvidenciaViewModel> Pendientes { get; set; }
    }

    public class EnviarResumenUsuarioEvidenciaViewModel
    {
        public string Descripcion { get; set; }
        /// <summary>
        /// Due date kept as text, so it is formatted before it reaches this model.
        /// </summary>
        public string Vencimiento { get; set; }
    }
}
