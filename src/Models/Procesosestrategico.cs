/*
 * A top-level strategic process with a name and scope, soft-deletable, grouping the operative
 * processes under it.
 */
using System.Collections.Generic;

#nullable disable

namespace SGI2.Models
{
    public class Procesosestrategico
    {
        public Procesosestrategico()
        {
            Procesooperativos = new HashSet<Procesooperativo>();
        }

        public int Id { get; set; }
        public string Nombre { get; set; }
        public string Alcance { get; set; }

        public bool Eliminado { get; set; }
        public virtual ICollection<Procesooperativo> Procesooperativos { get; set; }
    }
}
