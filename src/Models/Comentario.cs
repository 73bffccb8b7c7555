/*
 * A comment that a user or a department left on one uploaded evidence. It records its text and
 * date, with navigation properties to each related entity.
 */
using System;

#nullable disable

namespace SGI2.Models
{
    public class Comentario
    {
        public int Id { get; set; }
        public string Comentario1 { get; set; }
        public int IdEvidenciaCargada { get; set; }
        public DateTime Fecha { get; set; }
        public int? IdUsuario { get; set; }

        public int? IdDepartamento { get; set; }

        public virtual Departamento IdDepartamentoNavigation { get; set; }
        public virtual Evidenciascargada IdEvidenciaCargadaNavigation { get; set; }
        public virtual Usuario IdUsuarioNavigation { get; set; }
    }
}
