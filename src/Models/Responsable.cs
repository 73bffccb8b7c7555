/*
 * Assigns one department as responsible for one evidence; ResponsablesRepository queries these
 * links per department.
 */
#nullable disable

namespace SGI2.Models
{
    public class Responsable
    {
        public int Id { get; set; }
        public int IdEvidencia { get; set; }
        public int IdDepartamento { get; set; }

        public virtual Departamento IdDepartamentoNavigation { get; set; }
        public virtual Evidencia IdEvidenciaNavigation { get; set; }
    }
}
