/*
 * Admin-only screens for the single stored configuration record. Both Index and Correo render
 * whatever the repository returns first from GetFirst, and on post they update the record whose Id
 * the form sends back. Index passes the whole posted object to Editar, while Correo copies only
 * the SMTP fields onto the loaded entity. PruebaCorreo builds a test email from the
 * PlantillaPrueba view and reports the outcome through TempData to the Correo page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using SGI2.Models;
using SGI2.Repositories;
using System;
using System.Net.Mail;
using System.Threading.Tasks;

namespace SGI2.Controllers
{
    [Authorize(Roles="Administrador")]
    public class ConfiguracionController : Controller
    {
        /// <summary>
        /// The same injected context is handed to every repository and helper the actions create.
        /// </summary>
        public sgidb3Context context { get; set; }

        public ConfiguracionController(sgidb3Context ctx)
        {
            context = ctx;
        }

        [HttpGet]
        public IActionResult Index()
        {
            ConfiguracionRepository rep = new ConfiguracionRepository(context);
            return View(rep.GetFirst());
        }



        [HttpPost]
        public IActionResult Index(Configuracione c)
        {
            ConfiguracionRepository rep = new ConfiguracionRepository(context);
            try
            {
                // The record is updated only if one with the posted Id already exists, so an
                // unknown Id is silently ignored.
                var c1 = rep.GetById(c.Id);
                if(c1 != null)
                {
                    rep.Editar(c);
                }

                // The view is re-rendered from GetFirst rather than from the posted values, so the
                // form shows what is stored.
                return View(rep.GetFirst());
            }
            catch (Exception ex)
            {
                ModelState.AddModelError(ex);

                return View(rep.GetFirst());
            }
        }

        [HttpGet]
        public IActionResult Correo()
        {
            ConfiguracionRepository rep = new ConfiguracionRepository(context);

            return View(rep.GetFirst());
        }



        [HttpPost]
        public IActionResult Correo(Configuracione c)
        {
            ConfiguracionRepository rep = new ConfiguracionRepository(context);
            try
            {
                // Only the five SMTP fields are overwritten on the loaded entity, so every other
                // configuration field keeps its stored value.
                var c1 = rep.GetById(c.Id);
                if (c1 != null)
                {
                    c1.Smtpserver = c.Smtpserver;
                    c1.Smtppassword = c.Smtppassword;
                    c1.Smtpport = c.Smtpport;
                    c1.Smtpssl = c.Smtpssl;
                    c1.Smtpuser = c.Smtpuser;
                    rep.Update(c1);
                }

                return View(rep.GetFirst());
            }
            catch (Exception ex)
            {
                ModelState.AddModelError(ex);

                return View(rep.GetFirst());
            }
        }
        [HttpPost]
        public async Task<IActionResult> PruebaCorreo(string correo, string mensaje)
        {

            try
            {
                EmailHelper email = new EmailHelper(context);
                // The message is placed into the rendered template by replacing the marker text; a
                // null mensaje makes Replace remove the marker.
                string html = await this.RenderViewAsync("PlantillaPrueba", null);
                html = html.Replace("###MENSAJE###", mensaje);

                email.SendPrueba(correo, html, "Prueba de envio de correo");
                // TempData is used because the action redirects, and a plain view model would not
                // survive the redirect to Correo.
                TempData["ErrorCorreo"] = "Correo enviado.";
            }
            catch (Exception e)
            {
                TempData["ErrorCorreo"] = "Ha ocurrido un error: ";

                // When there is an inner exception, its message is shown instead of the wrapper's,
                // e.g. "Ha ocurrido un error: " followed by the inner text.
                if (e.InnerException != null)
                {
                    TempData["ErrorCorreo"] += e.InnerException.Message;
                }
                else
                {
                    TempData["ErrorCorreo"] += e.Message;
                }
            }
            return RedirectToAction("Correo");
        }
        /// <summary>
        /// Also serves as the template that PruebaCorreo renders to a string.
        /// </summary>
        public IActionResult PlantillaPrueba()
        {
            return View();
        }
    }
}
