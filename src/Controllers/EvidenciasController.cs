/*
 * Manages evidence records attached to an operational process, available to both the Departamento
 * and Administrador roles. Index loads one process with its strategic parent and its evidences,
 * while add, edit and delete go through EvidenciasRepository. Deletion sets Eliminado instead of
 * removing the row, and edit and delete refuse missing or flagged evidence. After a change, the
 * user returns to the owning process's Index. When no owning process can be determined, they go to
 * ProcesosEstrategicos instead.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using SGI2.Models.ViewModels;
using SGI2.Repositories;
using SGI2.Models;
using Microsoft.AspNetCore.Authorization;

namespace SGI2.Controllers
{
    [Authorize(Roles = "Departamento, Administrador")]
    public class EvidenciasController : Controller
    {
        public sgidb3Context context { get; set; }

        public EvidenciasController(sgidb3Context context)
        {
            this.context = context;
        }

        public IActionResult Index(int id)
        {
            EvidenciasViewModel vm = new EvidenciasViewModel();
            ProcesosOperativosRepository dr = new ProcesosOperativosRepository(context);
            // The process is loaded along with its strategic parent and its evidences, which
            // supply the header names and the list.
            Procesooperativo p = dr.GetByProcesoOperativoEvidencias(id);
            vm.idProcesoOperativo = p.Id;
            vm.NombreProcesoEstratégico = p.IdProcesoEstrategicoNavigation.Nombre;
            vm.NombreProcesoOperativo = p.Proceso;
            vm.Evidencias = p.Evidencia;
            // A blank evidence already tied to this process lets the page's form post a new item
            // with the correct IdProceso.
            vm.Evidencia = new Evidencia();
            vm.Evidencia.IdProceso = vm.idProcesoOperativo;
            return View(vm);
        }

        [HttpGet]
        public IActionResult Agregar(int id)
        {
            EvidenciasRepository r = new EvidenciasRepository(context);
            EvidenciasViewModel vm = r.GetEvidenciasViewModel(id);
            return View(vm);
        }
        [HttpPost]
        public IActionResult Agregar(EvidenciasViewModel vm)
        {
            EvidenciasRepository r = new EvidenciasRepository(context);
            try
            {
                if (r.Validate(vm.Evidencia, out List<string> errores))
                {
                    r.Insert(vm.Evidencia);
                    // The redirect uses the process id carried in the view model, which returns
                    // the user to the list for the same process.
                    return RedirectToAction("Index", new { id = vm.idProcesoOperativo });
                }
                else
                {
                    foreach (var item in errores)
                    {
                        ModelState.AddModelError("", item);
                    }
                    return View(vm);
                }
            }
            catch (Exception e)
            {

                ModelState.AddModelError("", e.Message);
                return View(vm);
            }
        }
        [HttpGet]
        public IActionResult Editar(int id)
        {
            EvidenciasRepository r = new EvidenciasRepository(context);
            Evidencia e = r.GetEvidenciaById(id);
            if (e == null || e.Eliminado)
            {
                // With no evidence there is no process id to return to, so the user goes to the
                // strategic processes list.
                return RedirectToAction("Index", "ProcesosEstrategicos");
            }
            return View(e);
        }
        [HttpPost]
        public IActionResult Editar(Evidencia ev)
        {
            try
            {
                EvidenciasRepository r = new EvidenciasRepository(context);
                if (r.Validate(ev, out List<string> errores))
                {
                    // Only Descripcion is copied, so the evidence stays attached to its stored
                    // process and keeps its deleted flag.
                    Evidencia e = r.GetEvidenciaById(ev.Id);
                    if (e != null && !e.Eliminado)
                    {
                        e.Descripcion = ev.Descripcion;
                        r.Update(e);
                    }
                    // The redirect uses the posted IdProceso, not the stored one.
                    return RedirectToAction("Index", new { id = ev.IdProceso });
                }
                else
                {
                    foreach (var item in errores)
                    {
                        ModelState.AddModelError("", item);
                    }
                    return View(ev);
                }
            }
            catch (Exception e)
            {
                ModelState.AddModelError("", e.Message);
            }
            // Reached only when an exception was caught, re-displaying the posted evidence with
            // the error message.
            return View(ev);
        }
        [HttpGet]
        public IActionResult Eliminar(int id)
        {
            EvidenciasRepository r = new EvidenciasRepository(context);
            Evidencia e = r.GetEvidenciaById(id);
            if (e == null || e.Eliminado)
            {
                return RedirectToAction("Index", "ProcesosEstrategicos");
            }
            return View(e);
        }
        [HttpPost]
        public IActionResult Eliminar(Evidencia ev)
        {
            try
            {
                EvidenciasRepository r = new EvidenciasRepository(context);
                Evidencia e = r.GetEvidenciaById(ev.Id);
                // Flagging is skipped if the evidence is already deleted, so repeating the post
                // changes nothing.
                if (e != null && !e.Eliminado)
                {
                    e.Eliminado = true;
                    r.Update(e);
                }

                if (e == null)
                    return RedirectToAction("Index", "ProcesosEstrategicos");
                // The stored IdProceso decides the return page, so even an already deleted
                // evidence leads back to its process list.
                return RedirectToAction("Index", new { id = e.IdProceso });
            }
            catch (Exception e)
            {
                ModelState.AddModelError("", e.Message);
            }
            return View(ev);
        }
    }
}
