/*
 * Shows department and administrator users the evidence of a chosen period and department, grouped
 * by operative process, and offers POST endpoints that assign, edit, delete and upload loaded
 * evidence records. Index, Evidencia and CargarArchivo take the period from session key
 * "idperiodo" first and then from the user's "Periodo" claim; Index writes its choice back to the
 * session so later requests reuse it. The user's "Id" claim is the acting department for
 * assigning, for ownership checks and for uploads. The POST actions answer 200 OK and report the
 * outcome in the body: true on success, a list of messages when a rule fails, or the exception
 * message string.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using SGI2.Models;
using SGI2.Models.ViewModels;
using SGI2.Repositories;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SGI2.Controllers
{
    [Authorize(Roles = "Departamento, Administrador")]
    public class MainDeptoController : Controller
    {
        public sgidb3Context Context { get; set; }
        public IWebHostEnvironment HostEnvironment { get; set; }
        public MainDeptoController(sgidb3Context context, IWebHostEnvironment env)
        {
            Context = context;
            HostEnvironment = env;
        }
        /// <summary>
        /// Builds the evidence board. The period comes from the posted value, then the session,
        /// then the "Periodo" claim, and then the last entry of the period list when the claim is
        /// 0. For example, with no session value, a claim of 0 and periods 1, 2 and 5, Periodo
        /// becomes 5. The department comes from the posted value, then session "IdDepto", then the
        /// user's own id.
        /// </summary>
        public IActionResult Index(MainDeptoIndexViewModel vm)
        {
            if (User.IsInRole("Usuario"))
                return RedirectToAction("Index", "Home");
            PeriodosRepository periodosRepository = new PeriodosRepository(Context);
            var idDepto = Convert.ToInt32(User.Claims.Where(x => x.Type == "Id").FirstOrDefault().Value);
            vm.Periodos = periodosRepository.GetAll().ToList();
            if (vm.Periodo == 0)
            {
                if (HttpContext.Session.GetInt32("idperiodo") != null)
                    vm.Periodo = HttpContext.Session.GetInt32("idperiodo").Value;
                else
                {
                    vm.Periodo = Convert.ToInt32(User.Claims.Where(x => x.Type == "Periodo").FirstOrDefault().Value);
                    if (vm.Periodo == 0 && vm.Periodos.Any())
                        vm.Periodo = vm.Periodos.Last().Id;
                }
            }
            // Stored here so that Evidencia and CargarArchivo, which read only the session and the
            // claim, use the period shown on this board.
            HttpContext.Session.SetInt32("idperiodo", vm.Periodo);
            if (vm.IdDepto == 0)
            {
                if (HttpContext.Session.GetInt32("IdDepto") != null)
                    vm.IdDepto = HttpContext.Session.GetInt32("IdDepto").Value;
                else
                    vm.IdDepto = idDepto;
            }
            DepartamentosRepository deptoR = new DepartamentosRepository(Context);
            ResponsablesRepository responsablesR = new ResponsablesRepository(Context);
            EvidenciasCargadasRepository evidencias = new EvidenciasCargadasRepository(Context);
            // The department list is built from the signed-in user's id, while the board can show
            // another department taken from the request or the session.
            vm.Departamentos = deptoR.GetDepartamentos(idDepto);
            // Sorting before GroupBy keeps each group in Descripcion order, because GroupBy keeps
            // the source order. Each distinct process becomes one group, so Add never meets a
            // duplicate key.
            var ev = responsablesR.GetEvidenciaByDepto(vm.IdDepto, vm.Periodo).OrderBy(x => x.Descripcion).GroupBy(x => x.IdProcesoNavigation);
            vm.Evidencias = new Dictionary<Procesooperativo, List<MainDeptoIndexEvidenciaViewModel>>();
            foreach (var item in ev)
            {
                // Each evidence makes two repository calls, one for PorRevisar and one for
                // Autorizado, so 20 evidences make 40 calls.
                vm.Evidencias.Add(item.Key, item.ToList().Select(x => new MainDeptoIndexEvidenciaViewModel
                {
                    Id = x.Id,
                    Nombre = x.Descripcion,
                    PorRevisar = evidencias.GetPorRevisar(x.Id, vm.Periodo, vm.IdDepto),
                    Autorizado = evidencias.GetAutorizado(x.Id, vm.Periodo, vm.IdDepto)
                }).ToList());
            }
            HttpContext.Session.SetInt32("IdDepto", vm.IdDepto);
            return View(vm);
        }
        /// <summary>
        /// Shows one evidence for the department in the URL, and an unknown evidence id redirects
        /// to Index. Unlike Index, there is no last-period fallback here, so a claim of 0 stays 0.
        /// </summary>
        [Route("[controller]/Evidencia/{departamento}/{id}")]
        public IActionResult Evidencia(int departamento, int id)
        {
            MainDeptoEvidenciaViewModel vm = new MainDeptoEvidenciaViewModel();
            ResponsablesRepository deptoR = new ResponsablesRepository(Context);
            var idDepto = Convert.ToInt32(User.Claims.Where(x => x.Type == "Id").FirstOrDefault().Value);
            var evidencia = deptoR.GetEvidencia(id);
            if (evidencia != null)
            {
                vm.IdDepto = departamento;
                vm.IdEvidencia = id;
                vm.Evidencia = evidencia.Descripcion;
                vm.ProcesoOperativo = evidencia.IdProcesoNavigation.Proceso;
                vm.ProcesoEstrategico = evidencia.IdProcesoNavigation.IdProcesoEstrategicoNavigation.Nombre;
                if (HttpContext.Session.GetInt32("idperiodo") != null)
                    vm.Periodo = HttpContext.Session.GetInt32("idperiodo").Value;
                else
                {
                    vm.Periodo = Convert.ToInt32(User.Claims.Where(x => x.Type == "Periodo").FirstOrDefault().Value);
                }
                EvidenciasCargadasRepository evidenciasCargadas = new EvidenciasCargadasRepository(Context);
                UsuariosRepository usuariosR = new UsuariosRepository(Context);
                DepartamentosRepository depto = new DepartamentosRepository(Context);
                // The query receives both the department from the URL and the signed-in user's id.
                vm.Evidencias = evidenciasCargadas.GetEvidenciasByDeptoPeriodo(id, vm.IdDepto, idDepto, vm.Periodo);
                vm.Usuarios = usuariosR.GetUsuarios().Select(x => new UsuarioEvidenciaViewModel
                {
                    Id = x.Id,
                    Usuario = x.Nombre,
                    Departamento = x.IdDepartamentoNavigation.Clave
                });
                vm.Departamentos = depto.GetDepartamentos().Select(x => new DepartamentoEvidenciaViewModel
                {
                    Id = x.Id,
                    Departamento = x.Nombre
                });
                ConfiguracionRepository configuracion = new ConfiguracionRepository(Context);
                ViewBag.Extensiones = configuracion.Extensiones;
            }
            else
                return RedirectToAction("Index");
            return View(vm);
        }

        /// <summary>
        /// Creates one record for each pair of recipient and dated entry, so 2 recipients and 3
        /// entries give 6 records. Each record starts as PorCargar, with an empty Url and the
        /// signed-in user as the assigning department.
        /// </summary>
        [HttpPost]
        public IActionResult Asignar(MainDeptoAsignarEvidenciaViewModel vm)
        {
            try
            {
                EvidenciasCargadasRepository r = new EvidenciasCargadasRepository(Context);
                List<string> errores;
                if (r.Validar(vm, out errores))
                {
                    var idDepto = Convert.ToInt32(User.Claims.Where(x => x.Type == "Id").FirstOrDefault().Value);
                    foreach (var u in vm.Usuarios)
                    {
                        foreach (var e in vm.Evidencias)
                        {
                            Evidenciascargada ed = new Evidenciascargada
                            {
                                IdEvidencia = vm.Evidencia,
                                Periodo = vm.Periodo,
                                Tipo = "archivo",
                                IdDeptoAsigno = idDepto,
                                Descripcion = e.Descripcion,
                                Estado = Estados.PorCargar,
                                FechaProgramada = e.Fecha.Value,
                                Url = ""
                            };
                            // A "DEPTO" prefix marks a department: "DEPTO12" sets Departamento 12
                            // and leaves the user null, while "34" sets Usuario 34 and leaves the
                            // department null.
                            if (u.StartsWith("DEPTO"))
                            {
                                ed.Usuario = null;
                                ed.Departamento = Convert.ToInt32(u.Replace("DEPTO", ""));
                            }
                            else
                            {
                                ed.Usuario = Convert.ToInt32(u);
                                ed.Departamento = null;
                            }

                            // Insert runs before the hash because Llave includes ed.Id, which the
                            // record gets from the insert. A null part adds nothing to the string,
                            // so period 3, evidence 7, no user, department 5 and id 12 hash
                            // "37512".
                            r.Insert(ed);
                            ed.Llave = Cifrado.GetMD5Hash($"{ ed.Periodo}{ed.IdEvidencia}{ed.Usuario}{ed.Departamento}{ed.Id}");
                            r.Update(ed);

                        }
                    }
                    return Ok(true);

                }
                else
                    return Ok(errores);
            }
            catch (Exception e)
            {
                return Ok(e.Message);
            }
        }
        /// <summary>
        /// An id that matches nothing returns true and removes nothing. Ownership is checked before
        /// any delete.
        /// </summary>
        [HttpPost]
        public IActionResult EliminarEv(int idEvidencia)
        {
            try
            {
                EvidenciasCargadasRepository r = new EvidenciasCargadasRepository(Context);
                var ev = r.GetEvidenciaById(idEvidencia);
                if (ev != null && !EsDeMisDepartamentos(ev))
                    return Ok(new List<string>() { "No tiene permiso para cambiar esta evidencia." });
                if (ev != null)
                {
                    string url = null;
                    if (!string.IsNullOrWhiteSpace(ev.Url) && !ev.Url.StartsWith("http://"))
                        url = HostEnvironment.WebRootPath + "/" + ev.Url;
                    if (User.IsInRole("Administrador"))
                    {
                        r.DeleteEvidencia(ev, url);
                    }
                    else
                    {
                        // Non-administrators are blocked only when the scheduled date is before
                        // today. Comparing dates without their time lets a record due today still
                        // be deleted.
                        if (ev.FechaProgramada.Date < DateTime.Now.Date)
                        {
                            var errores = new List<string>() { "No tiene permiso para eliminar una evidencia vencida. Acuda a un administrador." };
                            return Ok(errores);
                        }
                        else
                        {
                            r.DeleteEvidencia(ev, url);
                        }
                    }
                }
                return Ok(true);
            }
            catch (Exception e)
            {
                return Ok(e.Message);
            }
        }
        /// <summary>
        /// Only Descripcion and FechaProgramada are copied onto the stored record, so other posted
        /// fields are ignored. Validation runs on the merged entity, and an unknown id returns true
        /// without changes.
        /// </summary>
        [HttpPost]
        public IActionResult EditarEv(Evidenciascargada e)
        {
            try
            {
                EvidenciasCargadasRepository r = new EvidenciasCargadasRepository(Context);
                var ev = r.GetById(e.Id);
                if (ev != null && !EsDeMisDepartamentos(ev))
                    return Ok(new List<string>() { "No tiene permiso para cambiar esta evidencia." });
                if (ev != null)
                {
                    ev.Descripcion = e.Descripcion;
                    ev.FechaProgramada = e.FechaProgramada;
                    if (r.Validar(ev, out List<string> errores))
                        r.Update(ev);
                    else
                        return Ok(errores);
                }
                return Ok(true);
            }
            catch (Exception ex)
            {
                return Ok(ex.Message);
            }
        }
        /// <summary>
        /// Uploads a file as a new record for the user's own department, due at the end of the
        /// resolved period. The steps run in order: path check, extension check, insert to get the
        /// Id, hash, file write, and finally a history row.
        /// </summary>
        [HttpPost]
        public IActionResult CargarArchivo(IFormFile file1, string path, int id)
        {
            try
            {
                // The target folder is rejected before any database work if it resolves outside
                // the web root.
                if (!EstaDentroDeRaiz(HostEnvironment.WebRootPath, path))
                {
                    var errores = new List<string>() { "La ruta de destino no es válida." };
                    return Ok(errores);
                }
                EvidenciasCargadasRepository ev = new EvidenciasCargadasRepository(Context);
                PeriodosRepository pr = new PeriodosRepository(Context);

                var idDepto = Convert.ToInt32(User.Claims.Where(x => x.Type == "Id").FirstOrDefault().Value);
                int idper = 0;
                if (HttpContext.Session.GetInt32("idperiodo") != null)
                    idper = HttpContext.Session.GetInt32("idperiodo").Value;
                else
                {
                    idper = Convert.ToInt32(User.Claims.Where(x => x.Type == "Periodo").FirstOrDefault().Value);
                }
                var periodo = pr.GetById(idper);
                if (!new ConfiguracionRepository(Context).ExtensionPermitida(file1.FileName))
                    return Ok(new List<string>() { "El tipo de archivo no está permitido." });
                Evidenciascargada ec = new Evidenciascargada()
                {
                    IdEvidencia = id,
                    Periodo = periodo.Id,
                    Tipo = "archivo",
                    Departamento = idDepto,
                    IdDeptoAsigno = idDepto,
                    Usuario = null,
                    Descripcion = ev.GetDescripcionEvidencia(id),
                    Estado = Estados.PorRevisar,
                    FechaProgramada = periodo.Final,
                    Url = ""
                };
                ev.Insert(ec);
                // Here GetValueOrDefault turns the null user into 0, so period 3, evidence 7,
                // department 5 and id 45 hash "370545".
                ec.Llave = Cifrado.GetMD5Hash($"{ec.Periodo}{ec.IdEvidencia}{ec.Usuario.GetValueOrDefault()}{ec.Departamento}{ec.Id}");
                ev.Update(ec);
                if (ec != null)
                {
                    // The file is named by the record Id. For example, "reporte.pdf" sent with
                    // path "evidencias/3" for record 45 is saved as "/evidencias/3/45.pdf", and
                    // that relative string becomes Url.
                    Directory.CreateDirectory(HostEnvironment.WebRootPath + "/" + path);
                    var filepath = "/" + path + "/" + ec.Id.ToString() + Path.GetExtension(file1.FileName);
                    using var fs = System.IO.File.Create(HostEnvironment.WebRootPath + filepath);
                    file1.CopyTo(fs);
                    fs.Close();
                    ec.Url = filepath;
                    ec.Estado = Estados.PorRevisar;
                    ev.Update(ec);

                    Evidenciahistorial historial = new Evidenciahistorial()
                    {
                        Estado = Estados.PorRevisar,
                        Fecha = DateTime.Now,
                        IdEvidencia = ec.Id
                    };
                    ev.Insert(historial);
                }

                return Ok(true);
            }
            catch (Exception e)
            {
                return Ok(e.Message);
            }
        }
        //El administrador cambia cualquier evidencia; un departamento, las que asignó o entrega él o uno de sus departamentos
        private bool EsDeMisDepartamentos(Evidenciascargada ev)
        {
            if (User.IsInRole("Administrador"))
                return true;
            var idDepto = Convert.ToInt32(User.Claims.Where(x => x.Type == "Id").FirstOrDefault().Value);
            // The ids are cast to int? so that Contains can compare them with the nullable
            // IdDeptoAsigno and Departamento; a null value matches none of them.
            var deptos = new DepartamentosRepository(Context).GetDepartamentos(idDepto).Select(x => (int?)x.Id).ToList();
            return deptos.Contains(ev.IdDeptoAsigno) || deptos.Contains(ev.Departamento);
        }

        /// <summary>
        /// Requires the fully resolved target, ending in a separator, to start with the resolved
        /// root plus a separator, ignoring case. With root "/www", "docs/a" becomes "/www/docs/a/"
        /// and passes, "../etc" becomes "/etc/" and fails, and "../wwwx" becomes "/wwwx/" and
        /// fails.
        /// </summary>
        private static bool EstaDentroDeRaiz(string raiz, string ruta)
        {
            var raizCompleta = Path.GetFullPath(raiz + "/");
            var carpeta = Path.GetFullPath(raiz + "/" + ruta);
            // A path of "." resolves to "/www" with no trailing separator. Adding the separator
            // makes it "/www/", so the root itself passes.
            if (!carpeta.EndsWith(Path.DirectorySeparatorChar.ToString()) && !carpeta.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                carpeta += Path.DirectorySeparatorChar;
            return carpeta.StartsWith(raizCompleta, StringComparison.OrdinalIgnoreCase);
        }
    }
}
