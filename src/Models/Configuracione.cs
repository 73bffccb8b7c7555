/*
 * Holds the application's configuration: the institution name, two period text values, accepted
 * file types, and the server, port, SSL flag and credentials used for SMTP mail.
 */
#nullable disable

namespace SGI2.Models
{
    public class Configuracione
    {
        public int Id { get; set; }
        public string NombreTecnologico { get; set; }
        public string PrimerPeriodo { get; set; }
        public string SegundoPeriodo { get; set; }
        public string TiposArchivo { get; set; }
        public string Smtpserver { get; set; }
        public int? Smtpport { get; set; }
        public bool? Smtpssl { get; set; }
        public string Smtpuser { get; set; }
        public string Smtppassword { get; set; }
    }
}
