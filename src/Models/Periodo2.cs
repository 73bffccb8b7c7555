/*
 * A reduced period shape holding only an id and a name.
 */
#nullable disable

namespace SGI2.Models
{
    public class Periodo2
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
    }
}
