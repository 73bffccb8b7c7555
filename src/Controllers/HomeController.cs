/*
 * Handles sign-in, the landing pages and the per-document actions of an evidence-tracking site,
 * branching on the roles Usuario, Departamento and Administrador and on the "Id" and "Periodo"
 * claims written into the auth cookie at login. Actions build their own repositories over the
 * shared Contexto, so each request works against one database context. A document
 * (Evidenciascargada) changes state through upload, delete, authorize and reject actions, and each
 * change also inserts an Evidenciahistorial row holding the new state and time. Uploads and
 * deletions are gated by PuedeCargar for permission and by DentroDeRaiz for file paths. Comment,
 * authorize and reject actions then render an e-mail body from a view and send it when EmailHelper
 * allows, swallowing mail errors so the action still reports success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using SGI2.Models;
using SGI2.Repositories;
using Microsoft.EntityFrameworkCore;
using SGI2.Models.ViewModels;
using SGI2.Models.Cumplimiento;
using Microsoft.Extensions.Caching.Memory;

namespace SGI2.Controllers
{
    /// <summary>
    /// Lifts the request body size limit for every action here, so large uploads posted to
    /// CargarArchivo are not cut off by the server's default cap.
    /// </summary>
    [DisableRequestSizeLimit]
    public class HomeController : Controller
    {
        /// <summary>
        /// EF Core context injected per request and passed into every repository these actions
        /// create, so all reads and writes in one action share the same context.
        /// </summary>
        public sgidb3Context Contexto { get; set; }
        /// <summary>
        /// Only WebRootPath is read from this, as the base folder for uploaded files, for deletions
        /// and as the boundary DentroDeRaiz checks against.
        /// </summary>
        public IWebHostEnvironment HostEnvironment { get; set; }

        /// <summary>
        /// Handed to ReportesCumplimiento in Cumplimiento and Historial; no other action here uses
        /// it.
        /// </summary>
        public IMemoryCache Cache { get; }

        public HomeController(sgidb3Context context, IWebHostEnvironment env, IMemoryCache cache)
        {
            Contexto = context;
            HostEnvironment = env;
            Cache = cache;
        }

        public string DatosServer()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Request.Headers[x -forwarded-host]: " + Request.Headers["x-forwarded-host"]);
            sb.AppendLine("HttpContext.Request.Host.Value: " + HttpContext.Request.Host.Value);
            sb.AppendLine("DomainName: " + HttpContext.Request.Scheme + "://" + HttpContext.Request.Host.Value + HttpContext.Request.PathBase + "/");
            // Casting the header's StringValues to string yields null when the header is absent,
            // which makes the next line fall back to the request host.
            var appDomain = (string)Request.Headers["x-forwarded-host"];
            appDomain = string.IsNullOrEmpty(appDomain) ? HttpContext.Request.Host.Value : appDomain;
            string DomainName2 = HttpContext.Request.Scheme + "://" + appDomain + HttpContext.Request.PathBase + "/";
            sb.AppendLine("DomainName2: " + DomainName2);
            return sb.ToString();
        }

        /// <summary>
        /// Signed-in visitors skip the login form: Usuario goes to Main and every other
        /// authenticated role goes to the MainDepto index.
        /// </summary>
        public IActionResult Index()
        {
            
            if (User.Identity.IsAuthenticated)
            {
                if (User.IsInRole("Usuario"))
                    return RedirectToAction("Main");
                else
                    return RedirectToAction("Index", "MainDepto");
            }
            
            return View();
        }

        [HttpPost]
        public async Task<IActionResult> Index(string user, string password)
        {
            try
            {
                // Clearing the session first drops any "idperiodo" left by an earlier login, so
                // Main falls back to the new user's "Periodo" claim.
                HttpContext.Session.Clear();
                LoginRepository loginRepo = new LoginRepository(Contexto);
                List<Claim> claims = loginRepo.IniciarSesion(user, password);
                // IniciarSesion returns null for unknown user or wrong password; only then is the
                // generic error shown.
                if (claims == null)
                {
                    ModelState.AddModelError("", "Nombre de usuario o contraseña incorrectos");
                } else
                {
                    var claimsIdentity = new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme);
                    await HttpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, new ClaimsPrincipal(claimsIdentity));
                    // The role claim picks the landing page: Departamento and Administrador go to
                    // MainDepto and any other role to Main. A missing role claim makes
                    // FirstOrDefault return null, and the resulting exception becomes a model
                    // error in the catch below.
                    var rol = claims.FirstOrDefault(x => x.Type == ClaimTypes.Role).Value;
                    if (rol == "Departamento" || rol == "Administrador")
                        return RedirectToAction("Index", "MainDepto");
                    else
                        return RedirectToAction("Main");
                }
                // Reached only when the credentials were rejected, re-showing the login form with
                // the error.
                return View();
            } catch (Exception e)
            {
                ModelState.AddModelError("", e.Message);
                return View();
            }
            

        }

        /// <summary>
        /// Dashboard for the Usuario role; the other two roles are sent to MainDepto at once. The
        /// period is taken from the request, then from the session key "idperiodo", then from the
        /// "Periodo" claim, and finally from the last period GetAll returns. The chosen period's
        /// documents are then shaped into a tree of process, evidence and document.
        /// </summary>
        [Authorize(Roles = "Departamento, Administrador, Usuario")]
        public IActionResult Main(MainViewModel vm)
        {
            if (User.IsInRole("Departamento") || User.IsInRole("Administrador"))
                return RedirectToAction("Index", "MainDepto");

            // Read before the role check; Usuario is the only role that gets past the redirect
            // above.
            var IdUsuario = Convert.ToInt32(User.Claims.FirstOrDefault(x => x.Type == "Id").Value);
            if (User.IsInRole("Usuario"))
            {
                PeriodosRepository periodosRepo = new PeriodosRepository(Contexto);
                ProcesosEstrategicosRepository procesosRepo = new ProcesosEstrategicosRepository(Contexto);
                EvidenciasCargadasRepository evidenciasRepo = new EvidenciasCargadasRepository(Contexto);

                vm.Periodos = periodosRepo.GetAll().ToList();
                // Zero means no period was posted, as on a first visit or a plain link.
                if (vm.Periodo == 0)
                {
                    var p = HttpContext.Session.GetInt32("idperiodo");
                    if (p.HasValue)
                    {
                        vm.Periodo = p.Value;
                    }
                    else
                    {
                        var IdPeriodo = Convert.ToInt32(User.Claims.FirstOrDefault(x => x.Type == "Periodo").Value);
                        vm.Periodo = IdPeriodo;
                        // Example: claim value "0" with periods returned in the order Id 3, 5, 7
                        // gives Periodo 7, the last in the repository's order rather than the
                        // highest Id.
                        if (vm.Periodo == 0 && vm.Periodos.Any())
                        {
                            vm.Periodo = vm.Periodos.Last().Id;
                        }
                    }
                }
                // Written on every visit, so a period chosen from the page stays selected on later
                // visits until the next login clears the session.
                HttpContext.Session.SetInt32("idperiodo", vm.Periodo);
                vm.Usuario = IdUsuario;

                // Sorting before grouping sets the display order, since LINQ GroupBy keeps groups
                // and their items in order of first appearance.
                List<Evidenciascargada> evidenciasCargadas = evidenciasRepo.GetByUsuarioPeriodo(IdUsuario, vm.Periodo).OrderBy(x => x.IdEvidenciaNavigation.Descripcion).ThenBy(x => x.Descripcion).ToList();

                // Groups first by the process navigation object and then by the evidence
                // navigation object. These Select projections are deferred and run over the
                // in-memory list when the view enumerates them. FechaCarga is the first history
                // date in state PorRevisar, or the type's default when there is none.
                vm.EvidenciasCargadas = evidenciasCargadas.GroupBy(x => x.IdEvidenciaNavigation.IdProcesoNavigation).Select(x => new EvidenciaCargadaViewModel()
                {
                    Entrada = x.Key.Entrada,
                    ProcesoOperativo = x.Key.Proceso,
                    Evidencias = x.ToList().GroupBy(y => y.IdEvidenciaNavigation).Select(z => new EvidenciaDetallesViewModel()
                    {
                        IdEvidencia = z.Key.Id,
                        NombreEvidencia = z.Key.Descripcion,
                        Documentos = z.ToList().Select(d => new DocumentosViewModel()
                        {
                            Id = d.Id,
                            Descripcion = d.Descripcion,
                            Estado = d.Estado,
                            Fecha = d.FechaProgramada,
                            Responsable = d.IdDeptoAsignoNavigation.Clave,
                            Usuario = d.Usuario.Value,
                            Llave = d.Llave,
                            FechaCarga = d.Evidenciahistorials.Where(c => c.Estado == Estados.PorRevisar).Select(e => e.Fecha).FirstOrDefault()
                        })
                    })
                });
            }
            return View(vm);
        }

        /// <summary>
        /// Returns the partial listing documents for user us, evidence ev and period per; note the
        /// repository takes them in the order user, evidence, period.
        /// </summary>
        [Authorize(Roles = "Departamento, Administrador, Usuario")]
        public IActionResult EvidenciaUsuario(int us, int per, int ev)
        {
            EvidenciasCargadasRepository evidenciasRepo = new EvidenciasCargadasRepository(Contexto);
            IEnumerable<Evidenciascargada> evidenciasCargada = evidenciasRepo.GetUsuariosEvidenciaPeriodo(us, ev, per);
            return PartialView("ParcialEvidenciaUsuarios", evidenciasCargada);
        }

        /// <summary>
        /// Document detail page reached by its key through the route Documento/{llave}. It fills
        /// ViewBag with upload and authorize permissions, allowed extensions, the web root and a
        /// base URL. Both an unknown key and any exception redirect to Main, with the exception
        /// text in TempData["Excepcion"].
        /// </summary>
        [Authorize(Roles = "Departamento, Administrador, Usuario")]
        [Route("Documento/{llave}", Name = "DocumentoRoute")]
        public IActionResult Ver(string llave)
        {
            try
            {
                var documentoRepo = new EvidenciasCargadasRepository(Contexto);
                var documento = documentoRepo.GetByUsuarioByLlave(llave);
                if (documento == null)
                {
                    return RedirectToAction("Main");
                }
                ViewBag.PuedeCargar = PuedeCargar(documento);
                var IdUsuario = Convert.ToInt32(User.Claims.FirstOrDefault(x => x.Type == "Id").Value);
                ViewBag.PuedeAutorizar = false;
                // Departamento or Administrador may authorize when the document belongs to a user
                // and the caller is the assigning department or one of its superiors. They may
                // also authorize when another department delivers it and the caller assigned it,
                // or when the caller is a superior. Example: IdDeptoAsigno 4, superiors {2, 1},
                // Departamento 9: callers 4, 2 and 1 get true, caller 9 gets false.
                if (User.IsInRole("Departamento") || User.IsInRole("Administrador"))
                {
                    var deptoRepo = new DepartamentosRepository(Contexto);
                    // IdDeptoAsigno.Value throws when no assigning department is set, which lands
                    // in the catch and redirects to Main.
                    var superiores = deptoRepo.GetSuperioresByDepartamento(documento.IdDeptoAsigno.Value);
                    if (documento.Usuario != null)
                        if (documento.IdDeptoAsigno == IdUsuario || superiores.Contains(IdUsuario))
                            ViewBag.PuedeAutorizar = true;
                    if ((documento.Departamento != null && documento.Departamento != documento.IdDeptoAsigno && documento.IdDeptoAsigno == IdUsuario) || superiores.Contains(IdUsuario))
                        ViewBag.PuedeAutorizar = true;
                }
                ConfiguracionRepository configRepo = new ConfiguracionRepository(Contexto);
                ViewBag.Extensiones = configRepo.Extensiones;
                ViewBag.RootPath = HostEnvironment.WebRootPath;
                // Built from the request host only, unlike DomainName2 in DatosServer, which
                // honors x-forwarded-host.
                ViewBag.DomainName = HttpContext.Request.Scheme + "://" + HttpContext.Request.Host.Value + HttpContext.Request.PathBase + "/";
                return View(documento);
            }
            catch (Exception e)
            {
                TempData["Excepcion"] = e.Message;
                return RedirectToAction("Main");
            }
        }

        /// <summary>
        /// Compliance report page. It accepts GET and POST so the filter form can post back to the
        /// same action. The period is defaulted from the claim and then from the last period. Which
        /// departments and users are offered depends on the role.
        /// </summary>
        [HttpGet]
        [HttpPost]
        public IActionResult Cumplimiento(MainCumplimientoViewModel vm)
        {
            var IdUsuario = Convert.ToInt32(User.Claims.FirstOrDefault(x => x.Type == "Id").Value);
            if (vm.IdPeriodo == 0)
            {
                var IdPeriodo = Convert.ToInt32(User.Claims.FirstOrDefault(x => x.Type == "Periodo").Value);

                vm.IdPeriodo = IdPeriodo;
            }
            var periodosRepo = new PeriodosRepository(Contexto);
            var deptoRepo = new DepartamentosRepository(Contexto);
            var usuariosRepo = new UsuariosRepository(Contexto);

            vm.Periodos = periodosRepo.GetAll();
            // FirstOrDefault-style fallbacks below give 0 when a list is empty, and a 0 user later
            // yields an empty report.
            if (vm.IdPeriodo == 0 && vm.Periodos.Any())
            {
                vm.IdPeriodo = vm.Periodos.Last().Id;
            }
            // Administrador sees every department and any user of the chosen one.
            if (User.IsInRole("Administrador"))
            {
                vm.Departamentos = deptoRepo.GetAll();
                if (vm.IdDepartamento == 0)
                {
                    vm.IdDepartamento = vm.Departamentos.Select(x => x.Id).FirstOrDefault();
                }
                vm.Usuarios = usuariosRepo.GetByDepartamento(vm.IdDepartamento);
                // Example: an administrator switches from department 3 to 5 while user 12 of
                // department 3 is still selected; 12 is not among department 5's users, so it
                // resets to 0 and the table stays empty until a user is picked.
                if (!vm.Usuarios.Any(x => x.Id == vm.IdUsuario))
                {
                    vm.IdUsuario = 0;
                }
            }
            else if (User.IsInRole("Usuario"))
            {
                vm.Departamentos = deptoRepo.GetDepartamentoByUsuario(IdUsuario);
                if (vm.IdDepartamento == 0)
                {
                    vm.IdDepartamento = vm.Departamentos.Select(x => x.Id).FirstOrDefault();
                }
                vm.Usuarios = usuariosRepo.GetUsuarioByIdUsuario(IdUsuario);
                vm.IdUsuario = IdUsuario;
            }
            else
            {
                // Remaining role (Departamento) sees only the departments GetDepartamentos returns
                // for its own Id.
                vm.Departamentos = deptoRepo.GetDepartamentos(IdUsuario);
                if (vm.IdDepartamento == 0)
                {
                    vm.IdDepartamento = vm.Departamentos.Select(x => x.Id).FirstOrDefault();
                }
                vm.Usuarios = usuariosRepo.GetByDepartamento(vm.IdDepartamento);
                if (!vm.Usuarios.Any(x => x.Id == vm.IdUsuario))
                {
                    vm.IdUsuario = 0;
                }
            }



            if (vm.IdUsuario == 0)
            {
                vm.Evidencias = new List<MainCumplimientoEvidenciaViewModel>();
            }
            else
            {
                var reportesRepo = new ReportesCumplimiento(Contexto, Cache);
                var evidenciasRepo = new EvidenciasRepository(Contexto);

                var cumplimiento = reportesRepo.GetByUsuarioPeriodo(vm.IdUsuario, vm.IdPeriodo).ToList();

                // One view model per evidence Id, with one GetEvidenciaById query per group to
                // fetch the evidence description and process name.
                var evidencias_cumplimiento = cumplimiento.GroupBy(x => x.IdEvidencia);

                List<MainCumplimientoEvidenciaViewModel> evidencias = new List<MainCumplimientoEvidenciaViewModel>();



                foreach (var evidencia in evidencias_cumplimiento)
                {

                    var evidencia_vm = new MainCumplimientoEvidenciaViewModel();
                    evidencia_vm.EvidenciasCumplimiento = evidencia.ToList();
                    var evidencia_bd = evidenciasRepo.GetEvidenciaById(evidencia.Key);
                    evidencia_vm.NombreEvidencia = evidencia_bd.Descripcion;
                    evidencia_vm.IdEvidencia = evidencia_bd.Id;
                    evidencia_vm.NombreProceso = evidencia_bd.IdProcesoNavigation.Proceso;
                    evidencias.Add(evidencia_vm);
                }
                vm.Evidencias = evidencias;
            }
            return View(vm);
        }

        /// <summary>
        /// Lists every strategic process and loads one with its evidences. With nothing posted it
        /// loads the first process; otherwise only the posted process's Id is used to reload full
        /// details from the database. An empty list passes Id 0 to GetProcesoEvidencias.
        /// </summary>
        [HttpGet]
        [HttpPost]
        public IActionResult ProcesosEstrategicos(HomeProcesosEstrategicosViewModel vm)
        {
            var procesosRepo = new ProcesosEstrategicosRepository(Contexto);

            vm.ProcesosEstrategicos = procesosRepo.GetAllProcesos();

            if (vm.ProcesoEstrategico == null)
            {
                vm.ProcesoEstrategico = procesosRepo.GetProcesoEvidencias(vm.ProcesosEstrategicos.Select(x => x.Id).FirstOrDefault());
            }
            else
            {
                vm.ProcesoEstrategico = procesosRepo.GetProcesoEvidencias(vm.ProcesoEstrategico.Id);
            }

            return View(vm);
        }

        /// <summary>
        /// Adds a comment to a document and notifies its owner by e-mail. The response is always
        /// 200: the body is true on success or a message text otherwise, so callers must inspect
        /// the body.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Comentar(int id, string comentario)
        {
            try
            {
                var documentoRepo = new EvidenciasCargadasRepository(Contexto);
                var documento = documentoRepo.GetEvidenciaById(id);
                if (documento == null)
                    return Ok("No se encontro el documento.");
                // Exactly one of these is set: a Usuario caller's Id is recorded as the user
                // author, any other role's Id as the department author.
                int? u = null;
                int? d = null;
                if (User.IsInRole("Usuario"))
                {
                    u = Convert.ToInt32(User.Claims.FirstOrDefault(x => x.Type == "Id").Value);
                }
                else
                {
                    d = Convert.ToInt32(User.Claims.FirstOrDefault(x => x.Type == "Id").Value);
                }
                documentoRepo.Comentar(id, comentario, u, d);
                try
                {
                    // A mail failure is swallowed here, after the comment is already saved, so the
                    // client still gets true.
                    EmailHelper e = new EmailHelper(Contexto);
                    if (e.PuedoEnviar)
                    {
                        var correoVM = new EvidenciaDatosCorreo();
                        correoVM.Documento = documento.Descripcion;
                        correoVM.Proceso = documento.IdEvidenciaNavigation.IdProcesoNavigation.Proceso;
                        correoVM.Evidencia = documento.IdEvidenciaNavigation.Descripcion;
                        correoVM.Comentario = comentario;
                        correoVM.Fecha = DateTime.Now;
                        // The recipient is the document's user when one is set, otherwise its
                        // department; with neither set, no mail is sent.
                        if (documento.Usuario != null)
                        {
                            correoVM.NombreDocente = documento.UsuarioNavigation.Nombre;
                            var mensajeCorreo = await this.RenderViewAsync("Comentado", correoVM);
                            e.SendPrueba(documento.UsuarioNavigation.Correo, mensajeCorreo, "Comentario sobre una evidencia en SGI3");
                        }
                        else if (documento.Departamento != null)
                        {
                            correoVM.NombreDocente = documento.DepartamentoNavigation.Nombre;
                            var mensajeCorreo = await this.RenderViewAsync("Comentado", correoVM);
                            e.SendPrueba(documento.DepartamentoNavigation.Correo, mensajeCorreo, "Comentario sobre una evidencia en SGI3");
                        }
                    }
                }
                catch
                {

                }

                return Ok(true);
            }
            catch (Exception e)
            {
                return Ok(e.Message);
            }
        }

        /// <summary>
        /// Renders the Comentado view that Comentar turns into the e-mail body, here with the model
        /// taken from the request.
        /// </summary>
        public IActionResult Comentado(EvidenciaDatosCorreo vm)
        {
            return View(vm);
        }

        /// <summary>
        /// Marks a document Autorizado, records the state in history and e-mails the owner,
        /// replying with true or an error text as Comentar does.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "Departamento, Administrador")]
        public async Task<IActionResult> Autorizar(int id)
        {
            try
            {
                var documentoRepo = new EvidenciasCargadasRepository(Contexto);
                var documento = documentoRepo.GetEvidenciaById(id);
                if (documento == null)
                    return Ok("No se encontro el documento.");
                // The state is changed before the history row is built, so the row copies the new
                // state.
                documento.Estado = Estados.Autorizado;
                var h = new Evidenciahistorial()
                {
                    Estado = documento.Estado,
                    IdEvidencia = documento.Id,
                    Fecha = DateTime.Now
                };
                documentoRepo.Insert(h);
                documentoRepo.Update(documento);
                try
                {
                    EmailHelper e = new EmailHelper(Contexto);
                    if (e.PuedoEnviar)
                    {
                        var correoVM = new EvidenciaDatosCorreo();
                        correoVM.Documento = documento.Descripcion;
                        correoVM.Proceso = documento.IdEvidenciaNavigation.IdProcesoNavigation.Proceso;
                        correoVM.Evidencia = documento.IdEvidenciaNavigation.Descripcion;
                        correoVM.Fecha = DateTime.Now;
                        if (documento.Usuario != null)
                        {
                            correoVM.NombreDocente = documento.UsuarioNavigation.Nombre;
                            var mensajeCorreo = await this.RenderViewAsync("Autorizado", correoVM);
                            e.SendPrueba(documento.UsuarioNavigation.Correo, mensajeCorreo, "Autorización de evidencia en SGI3");
                        }
                        else if (documento.Departamento != null)
                        {
                            correoVM.NombreDocente = documento.DepartamentoNavigation.Nombre;
                            var mensajeCorreo = await this.RenderViewAsync("Autorizado", correoVM);
                            e.SendPrueba(documento.DepartamentoNavigation.Correo, mensajeCorreo, "Autorización de evidencia en SGI3");
                        }
                    }
                }
                catch
                {

                }
                
                return Ok(true);
            }
            catch (Exception e)
            {
                return Ok(e.Message);
            }
        }

        /// <summary>
        /// Renders the Autorizado view used as the authorization e-mail body.
        /// </summary>
        public IActionResult Autorizado(EvidenciaDatosCorreo vm)
        {
            return View(vm);
        }

        /// <summary>
        /// Marks a document NoAutorizado, records history, stores the reason as a comment and
        /// e-mails the owner, with the same true-or-message reply as the other actions.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "Departamento, Administrador")]
        public async Task<IActionResult> Rechazar(int id, string comentario)
        {
            try
            {
                var documentoRepo = new EvidenciasCargadasRepository(Contexto);
                var documento = documentoRepo.GetEvidenciaById(id);

                // Read before the null check; a missing claim throws and becomes the returned
                // message.
                var IdUsuario = Convert.ToInt32(User.Claims.FirstOrDefault(x => x.Type == "Id").Value);

                if (documento == null)
                    return Ok("No se encontro el documento.");
                documento.Estado = Estados.NoAutorizado;
                var h = new Evidenciahistorial()
                {
                    Estado = documento.Estado,
                    IdEvidencia = documento.Id,
                    Fecha = DateTime.Now
                };
                documentoRepo.Insert(h);
                documentoRepo.Update(documento);

                // Stored with the prefix "No autorizado: " and the caller as department author,
                // while the e-mail below carries the comment without the prefix.
                documentoRepo.Comentar(id, "No autorizado: " + comentario, null, IdUsuario);
                try
                {
                    EmailHelper e = new EmailHelper(Contexto);
                    if (e.PuedoEnviar)
                    {
                        var correoVM = new EvidenciaDatosCorreo();
                        correoVM.Documento = documento.Descripcion;
                        correoVM.Proceso = documento.IdEvidenciaNavigation.IdProcesoNavigation.Proceso;
                        correoVM.Evidencia = documento.IdEvidenciaNavigation.Descripcion;
                        correoVM.Comentario = comentario;
                        correoVM.Fecha = DateTime.Now;
                        if (documento.Usuario != null)
                        {
                            correoVM.NombreDocente = documento.UsuarioNavigation.Nombre;
                            var mensajeCorreo = await this.RenderViewAsync("Rechazado", correoVM);
                            e.SendPrueba(documento.UsuarioNavigation.Correo, mensajeCorreo, "Rechazo de evidencia en SGI3");
                        }
                        else if (documento.Departamento != null)
                        {
                            correoVM.NombreDocente = documento.DepartamentoNavigation.Nombre;
                            var mensajeCorreo = await this.RenderViewAsync("Rechazado", correoVM);
                            e.SendPrueba(documento.DepartamentoNavigation.Correo, mensajeCorreo, "Rechazo de evidencia en SGI3");
                        }
                    }
                }
                catch
                {

                }
                return Ok(true);
            }
            catch (Exception e)
            {
                return Ok(e.Message);
            }
        }

        /// <summary>
        /// Renders the Rechazado view used as the rejection e-mail body.
        /// </summary>
        public IActionResult Rechazado(EvidenciaDatosCorreo vm)
        {
            return View(vm);
        }

        /// <summary>
        /// Clears the file of a document, sets it back to PorCargar and deletes the stored file. It
        /// replies with true or a message text.
        /// </summary>
        [HttpPost]
        public IActionResult Borrar(int id)
        {
            try
            {
                var documentoRepo = new EvidenciasCargadasRepository(Contexto);
                var documento = documentoRepo.GetById(id);
                if (documento == null)
                    return Ok("No se encontro el documento.");
                if (!PuedeCargar(documento))
                    return Ok("No tiene permiso para cambiar este documento.");
                string imgToDelete = "";
                if (!documento.Url.StartsWith("http://"))
                {
                    imgToDelete = HostEnvironment.WebRootPath + "/" + documento.Url;
                }

                documento.Url = "";
                documento.Estado = Estados.PorCargar;
                var h = new Evidenciahistorial()
                {
                    Estado = documento.Estado,
                    IdEvidencia = documento.Id,
                    Fecha = DateTime.Now
                };
                documentoRepo.Insert(h);
                documentoRepo.Update(documento);

                // The delete runs after the record is reset, so if it throws, the document is
                // already PorCargar and the client receives the exception text. A path outside the
                // web root is left on disk.
                if (!string.IsNullOrEmpty(imgToDelete) && DentroDeRaiz(imgToDelete))
                    System.IO.File.Delete(imgToDelete);

                return Ok(true);
            }
            catch (Exception e)
            {
                return Ok(e.Message);
            }
        }

        /// <summary>
        /// Same period, department and user resolution as Cumplimiento, with the same role rules
        /// and user reset. It differs in requiring one of the three roles and in rendering the
        /// Historial view.
        /// </summary>
        [Authorize(Roles = "Departamento, Administrador, Usuario")]
        public IActionResult Historial(MainCumplimientoViewModel vm)
        {
            var IdUsuario = Convert.ToInt32(User.Claims.FirstOrDefault(x => x.Type == "Id").Value);
            if (vm.IdPeriodo == 0)
            {
                var IdPeriodo = Convert.ToInt32(User.Claims.FirstOrDefault(x => x.Type == "Periodo").Value);

                vm.IdPeriodo = IdPeriodo;
            }
            var periodosRepo = new PeriodosRepository(Contexto);
            var deptoRepo = new DepartamentosRepository(Contexto);
            var usuariosRepo = new UsuariosRepository(Contexto);

            vm.Periodos = periodosRepo.GetAll();
            if (vm.IdPeriodo == 0 && vm.Periodos.Count() > 0)
            {
                vm.IdPeriodo = vm.Periodos.Last().Id;
            }
            if (User.IsInRole("Administrador"))
            {
                vm.Departamentos = deptoRepo.GetAll();
                if (vm.IdDepartamento == 0)
                {
                    vm.IdDepartamento = vm.Departamentos.Select(x => x.Id).FirstOrDefault();
                }
                vm.Usuarios = usuariosRepo.GetByDepartamento(vm.IdDepartamento);
                if (!vm.Usuarios.Any(x => x.Id == vm.IdUsuario))
                {
                    vm.IdUsuario = 0;
                }
            } else if (User.IsInRole("Usuario"))
            {
                vm.Departamentos = deptoRepo.GetDepartamentoByUsuario(IdUsuario);
                if (vm.IdDepartamento == 0)
                {
                    vm.IdDepartamento = vm.Departamentos.Select(x => x.Id).FirstOrDefault();
                }
                vm.Usuarios = usuariosRepo.GetUsuarioByIdUsuario(IdUsuario);
                vm.IdUsuario = IdUsuario;
            }
            else
            {
                vm.Departamentos = deptoRepo.GetDepartamentos(IdUsuario);
                if (vm.IdDepartamento == 0)
                {
                    vm.IdDepartamento = vm.Departamentos.Select(x => x.Id).FirstOrDefault();
                }
                vm.Usuarios = usuariosRepo.GetByDepartamento(vm.IdDepartamento);
                if (!vm.Usuarios.Any(x => x.Id == vm.IdUsuario))
                {
                    vm.IdUsuario = 0;
                }
            }
            
            

            if (vm.IdUsuario == 0)
            {
                vm.Evidencias = new List<MainCumplimientoEvidenciaViewModel>();
            }
            else
            {
                var reportesRepo = new ReportesCumplimiento(Contexto, Cache);
                var evidenciasRepo = new EvidenciasRepository(Contexto);

                var cumplimiento = reportesRepo.GetByUsuarioPeriodo(vm.IdUsuario, vm.IdPeriodo).ToList();

                var evidencias_cumplimiento = cumplimiento.GroupBy(x => x.IdEvidencia);

                List<MainCumplimientoEvidenciaViewModel> evidencias = new List<MainCumplimientoEvidenciaViewModel>();



                foreach (var evidencia in evidencias_cumplimiento)
                {

                    var evidencia_vm = new MainCumplimientoEvidenciaViewModel();
                    evidencia_vm.EvidenciasCumplimiento = evidencia.ToList();
                    var evidencia_bd = evidenciasRepo.GetEvidenciaById(evidencia.Key);
                    evidencia_vm.NombreEvidencia = evidencia_bd.Descripcion;
                    evidencia_vm.IdEvidencia = evidencia_bd.Id;
                    evidencia_vm.NombreProceso = evidencia_bd.IdProcesoNavigation.Proceso;
                    evidencias.Add(evidencia_vm);
                }
                vm.Evidencias = evidencias;
            }
            return View(vm);
        }

        /// <summary>
        /// Removes the auth cookie; the session is left as is and is cleared at the next login.
        /// </summary>
        public async Task<IActionResult> Logout()
        {
            await HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
            return RedirectToAction("Index");
        }

        public IActionResult AccessDenied()
        {
            return View();
        }

        /// <summary>
        /// Saves an uploaded file for a document and moves it to PorRevisar. An Id with no document
        /// returns true without saving anything.
        /// </summary>
        [HttpPost]
        [DisableRequestSizeLimit]
        public IActionResult CargarArchivo(IFormFile file1, string path, int id, string llave)
        {
            try
            {
                var documentoRepo = new EvidenciasCargadasRepository(Contexto);
                var documento = documentoRepo.GetById(id);
                if (documento != null && !PuedeCargar(documento))
                    return Ok("No tiene permiso para cambiar este documento.");
                if (documento != null)
                {
                    // The extension check runs before any path is built or file is written.
                    if (!new ConfiguracionRepository(Contexto).ExtensionPermitida(file1.FileName))
                        return Ok("El tipo de archivo no está permitido.");
                    var ext = System.IO.Path.GetExtension(file1.FileName);
                    // Example: path "evidencias", id 15 and a .pdf file give "/evidencias/15_"
                    // plus a 12-digit yyMMddhhmmss stamp plus ".pdf".
                    var url = string.Format("/{0}/{1}_{2}{3}", path, id, DateTime.Now.ToString("yyMMddhhmmss"), ext);
                    // Both the folder and the final file must resolve inside the web root, so a
                    // path such as "../x" that climbs out is answered with "Ruta no válida."
                    // before anything is created.
                    if (!DentroDeRaiz(HostEnvironment.WebRootPath + "/" + path) || !DentroDeRaiz(HostEnvironment.WebRootPath + url))
                        return Ok("Ruta no válida.");
                    // CreateDirectory does nothing when the folder already exists.
                    Directory.CreateDirectory(HostEnvironment.WebRootPath + "/" + path);
                    using var newDocument = System.IO.File.Create(HostEnvironment.WebRootPath + url);
                    file1.CopyTo(newDocument);
                    // Closing here releases the file before the database update. The using
                    // declaration would otherwise hold the file until the method returns.
                    newDocument.Close();
                    documento.Url = url;
                    documento.Estado = Estados.PorRevisar;
                    documentoRepo.Update(documento);
                    var h = new Evidenciahistorial()
                    {
                        Estado = Estados.PorRevisar,
                        Fecha = DateTime.Now,
                        IdEvidencia = id
                    };
                    // Here the history row is inserted after the document update, the reverse of
                    // the other state-changing actions.
                    documentoRepo.Insert(h);
                }
                return Ok(true);
            }
            catch (Exception e)
            {
                return Ok(e.Message);
            }
        }

        //Solo el usuario o el departamento que entrega el documento, o el que lo asignó, cargan o borran su archivo
        private bool PuedeCargar(Evidenciascargada documento)
        {
            // A missing Id claim gives null through ?., and Convert.ToInt32(null) returns 0.
            // Administrador passes neither role check and always gets false. Example: a
            // Departamento caller 4 on a document with Departamento 9 and IdDeptoAsigno 4 gets
            // true.
            var IdUsuario = Convert.ToInt32(User.Claims.FirstOrDefault(x => x.Type == "Id")?.Value);
            if (User.IsInRole("Usuario"))
                return documento.Usuario == IdUsuario;
            return User.IsInRole("Departamento") && (documento.Departamento == IdUsuario || documento.IdDeptoAsigno == IdUsuario);
        }

        /// <summary>
        /// Both paths are made absolute with GetFullPath, which resolves . and .. segments, and
        /// have trailing separators trimmed. The path is inside only if it equals the root or
        /// starts with the root plus a separator, so a sibling folder such as wwwroot2 does not
        /// match wwwroot. Example: root /srv/app/wwwroot and ruta /srv/app/wwwroot/a/../../config
        /// resolve to /srv/app/config and give false. An empty WebRootPath falls back to the
        /// filesystem root, and the ordinal comparison is case-sensitive.
        /// </summary>
        private bool DentroDeRaiz(string ruta)
        {
            var raiz = System.IO.Path.GetFullPath(string.IsNullOrEmpty(HostEnvironment.WebRootPath) ? "/" : HostEnvironment.WebRootPath)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            var completa = System.IO.Path.GetFullPath(ruta)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            return completa == raiz || completa.StartsWith(raiz + System.IO.Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }

        public IActionResult CambiarContraseña()
        { 
            return View();
        }

        /// <summary>
        /// Changes the caller's own password, chosen by the "Id" claim. It rejects blank input and
        /// anything over 16 characters, so 16 passes and 17 fails.
        /// </summary>
        [HttpPost]
        public IActionResult CambiarContraseña(int id, string password)
        {
            var IdUsuario = Convert.ToInt32(User.Claims.FirstOrDefault(x => x.Type == "Id").Value);

            if (string.IsNullOrWhiteSpace(password)) {
                ModelState.AddModelError("", "La contraseña no puede estar en blanco");
                return View();
            }
   
            if (password.Length > 16) {
                ModelState.AddModelError("", "La contraseña no deben contener mas de 16 caracteres.");
                return View();
            }   

            // A Usuario caller's record is in the Usuarios table and a Departamento caller's in
            // the Departamentos table. Administrador matches neither, so nothing is changed and no
            // message is shown.
            if (this.User.IsInRole("Usuario"))
            {
                var userRepo = new UsuariosRepository(Contexto);
                var result = userRepo.GetById(IdUsuario);
                if (result != null)
                {
                    result.Contraseña = LoginRepository.CifrarContraseña(password);
                    userRepo.Update(result);
                    // The success notice travels as a model-state error so the view shows it
                    // alongside validation messages.
                    ModelState.AddModelError("", "La contraseña ha sido cambiada exitosamente.");
                }
            }

            if (this.User.IsInRole("Departamento"))
            {
                var depasRepo = new DepartamentosRepository(Contexto);
                var result = depasRepo.GetById(IdUsuario);
                if (result != null)
                {
                    result.Contraseña = LoginRepository.CifrarContraseña(password);
                    depasRepo.Update(result);
                    ModelState.AddModelError("", "La contraseña ha sido cambiada exitosamente.");
                }
            }
            return View();
        }

        /// <summary>
        /// Sends one fixed HTML test message synchronously to two Bcc recipients over SMTP on port
        /// 587 with SSL and explicit credentials. There is no catch, so a send failure escapes the
        /// action; success returns an empty 200.
        /// </summary>
        public IActionResult SendEmail()
        {
            MailMessage mailMessage = new MailMessage();
            mailMessage.From = new MailAddress("sgi@institute.example", "Sistema de Gestión Integral 3");
            mailMessage.Subject = "testing";
            mailMessage.IsBodyHtml = true;
            mailMessage.Body = "Una prueba de correo electrónico desde SGI3";
            mailMessage.Bcc.Add("admin@mail.example");
            mailMessage.Bcc.Add("staff@institute.example");

            SmtpClient smtpClient = new SmtpClient("smtp.outlook.office365.com"); // server            
            smtpClient.Port = 587; // port number
            smtpClient.EnableSsl = true;
            smtpClient.UseDefaultCredentials = false;
            // now authenticating
            System.Net.NetworkCredential NetworkCred = new System.Net.NetworkCredential("sgi@institute.example", "<SMTP_PASSWORD>");
            smtpClient.Credentials = NetworkCred;
            smtpClient.Send(mailMessage);

            return Ok();
        }
    }
}
