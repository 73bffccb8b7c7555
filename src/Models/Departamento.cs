using System.Collections.Generic;

#nullable disable

namespace SGI2.Models
{
    /// <summary>
    /// Department that signs in with its Clave; IdSuperior points at the department above it, and
    /// the one with none is the administrator.
    /// </summary>
    public class Departamento
    {
        public Departamento()
        {
            InverseIdSuperiorNavigation = new HashSet<Departamento>();
        }

        public int Id { get; set; }
        public string Clave { get; set; }
        public string Nombre { get; set; }
        public int? IdSuperior { get; set; }
        public string Correo { get; set; }
        public string Contraseña { get; set; }
        public bool Eliminado { get; set; }

        public virtual Departamento IdSuperiorNavigation { get; set; }
        public virtual ICollection<Departamento> InverseIdSuperiorNavigation { get; set; }
    }
}
