/*
 * Sends mail through the SMTP settings in the first configuration row, which are read when the
 * helper is built. The constructor either leaves PuedoEnviar false and creates no client, or
 * builds the SmtpClient and records the account. Each send path must pass ValidarEnviar first,
 * because the client is null in the false case.
 */
using SGI2.Models;
using SGI2.Repositories;
using System;
using System.Net;
using System.Net.Mail;

public class EmailHelper
{
    private ConfiguracionRepository repos;
    private SmtpClient client;
    private string cuenta;

    public bool PuedoEnviar { get; private set; }

    public EmailHelper(sgidb3Context context)
    {
        repos = new ConfiguracionRepository(context);
        var conf = repos.GetFirst();
        // Server, user, port and SSL flag are all required. The password is not checked and may be
        // passed on as null.
        if (string.IsNullOrWhiteSpace(conf.Smtpserver) || string.IsNullOrWhiteSpace(conf.Smtpuser) ||
            conf.Smtpport == null || conf.Smtpssl == null)
        {
            PuedoEnviar = false;
            return;
        }
        var cred = new NetworkCredential(conf.Smtpuser, conf.Smtppassword);
        client = new SmtpClient(conf.Smtpserver)
        {
            Port = (int)conf.Smtpport,
            EnableSsl = (bool)conf.Smtpssl,
            UseDefaultCredentials = false,
            Credentials = cred
        };
        PuedoEnviar = true;
        // The SMTP user also serves as the From address in SendPrueba.
        cuenta = conf.Smtpuser;
    }

    private void Send(MailMessage mail)
    {
        ValidarEnviar();
        client.Send(mail);
    }

    public void SendPrueba(string correo, string mensaje, string subject = "Prueba de envio de correo")
    {
        ValidarEnviar();
        var mail = new MailMessage
        {
            From = new MailAddress(cuenta, "Sistema de Gestión Integral 3"),
            Subject = subject,
            IsBodyHtml = true,
            Body = mensaje
        };

        mail.To.Add(correo);
        client.Send(mail);
    }

    private void ValidarEnviar()
    {
        if (!PuedoEnviar)
            throw new Exception("No se han configurado las opciones de envio de correo en SGI3");
    }
}
