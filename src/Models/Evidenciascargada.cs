/*
 * One upload of an evidence for a given period, with its description, URL, type, state, schedule
 * date and key. It points to the uploading user, the uploading department and the assigning
 * department, and owns its comments and state history.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace SGI2.Models
{
    public class Evidenciascargada
    {
        public Evidenciascargada()
        {
            Comentarios = new HashSet<Comentario>();
            Evidenciahistorials = new HashSet<Evidenciahistorial>();
        }

        public int Id { get; set; }
        /// <summary>
        /// Foreign key to Periodo.Id, exposed through PeriodoNavigation, not a period number.
        /// </summary>
        public int Periodo { get; set; }
        public int IdEvidencia { get; set; }
        public string Descripcion { get; set; }
        public string Url { get; set; }
        public string Tipo { get; set; }
        public string Estado { get; set; }
        public int? Usuario { get; set; }
        /// <summary>
        /// Two separate department keys exist: GetEvidenciaByDepto matches a department that
        /// appears in either this one or IdDeptoAsigno.
        /// </summary>
        public int? Departamento { get; set; }
        public int? IdDeptoAsigno { get; set; }
        public DateTime FechaProgramada { get; set; }
        public string Llave { get; set; }

        public virtual Departamento DepartamentoNavigation { get; set; }
        public virtual Departamento IdDeptoAsignoNavigation { get; set; }
        public virtual Evidencia IdEvidenciaNavigation { get; set; }
        public virtual Periodo PeriodoNavigation { get; set; }
        public virtual Usuario UsuarioNavigation { get; set; }
        public virtual ICollection<Comentario> Comentarios { get; set; }
        public virtual ICollection<Evidenciahistorial> Evidenciahistorials { get; set; }
    }
}
