/*
 * User entity that holds login fields, an email, an Eliminado flag and a department key. It also
 * holds a department navigation and two child collections for comments and loaded evidence.
 */
using System.Collections.Generic;

namespace SGI2.Models
{
    public class Usuario
    {
        /// <summary>
        /// Both collections start as empty HashSets, so adding to a new user never hits a null
        /// collection.
        /// </summary>
        public Usuario()
        {
            Comentarios = new HashSet<Comentario>();
            Evidenciascargada = new HashSet<Evidenciascargada>();
        }

        public int Id { get; set; }
        public string Nombre { get; set; }
        public string Clave { get; set; }
        public string Contraseña { get; set; }
        public string Correo { get; set; }
        public int IdDepartamento { get; set; }
        public bool Eliminado { get; set; }

        /// <summary>
        /// Navigation for the department whose key is IdDepartamento.
        /// </summary>
        public virtual Departamento IdDepartamentoNavigation { get; set; }
        public virtual ICollection<Comentario> Comentarios { get; set; }
        public virtual ICollection<Evidenciascargada> Evidenciascargada { get; set; }
    }
}
