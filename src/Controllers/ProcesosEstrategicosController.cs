/*
 * Lists, creates, edits and soft-deletes strategic processes. Each action builds its own
 * repository over the context injected through the constructor. Records flagged as deleted are
 * treated like missing ones: the GET forms redirect to the list, and the POST actions leave them
 * unchanged.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SGI2.Models;
using SGI2.Repositories;
using Microsoft.AspNetCore.Authorization;

namespace SGI2.Controllers
{
    /// <summary>
    /// Only users in the Departamento or the Administrador role can reach these actions.
    /// </summary>
    [Authorize(Roles = "Departamento, Administrador")]

    public class ProcesosEstrategicosController : Controller
    {

        public sgidb3Context context { get; set; }

        public ProcesosEstrategicosController(sgidb3Context context)
        {
            this.context = context;
        }
        
        public IActionResult Index()
        {
            var repository = new ProcesosEstrategicosRepository(context);
            // The view receives whatever GetAllProcesos returns. Any filtering of deleted rows
            // happens in the repository.
            return View(repository.GetAllProcesos());
        }

        public IActionResult Agregar()
        {
            Procesosestrategico p = new Procesosestrategico();
            return View(p);
        }

        [HttpPost]
        public IActionResult Agregar(Procesosestrategico pr)
        {          
            var repository = new ProcesosEstrategicosRepository(context);
            try
            {
                // Validate reports a success flag and the list of messages. The insert happens
                // only when the flag is true.
                if (repository.Validate(pr, out List<string> errores))
                {
                    
                    repository.Insert(pr);
                    return RedirectToAction("Index");
                }
                else
                {
                    foreach (var item in errores)
                    {
                        this.ModelState.AddModelError("", item);
                    }
                }
            }
            catch (Exception ex)
            {
                ModelState.AddModelError("", ex.Message);
            }
            // After an error, the view is returned without a model object. Only ModelState carries
            // the posted values and the messages.
            return View();
        }

        public IActionResult Editar(int id)
        {
            var repository = new ProcesosEstrategicosRepository(context);
            var pe = repository.GetById(id);
            // Missing and soft-deleted processes both go back to the list, so a deleted process
            // cannot be edited.
            if (pe == null || pe.Eliminado == true)
            {
                return RedirectToAction("Index");
            }
            else
            {
                return View(pe);
            }
           
        }

        [HttpPost]
        public IActionResult Editar(Procesosestrategico pe)
        {
            try
            {
                ProcesosEstrategicosRepository repository = new ProcesosEstrategicosRepository(context);
                if (repository.Validate(pe, out List<string> errores))
                {
                    // The record is reloaded so that only Nombre and Alcance come from the form.
                    // The Eliminado flag and the other stored fields keep their values.
                    var p = repository.GetById(pe.Id);
                    if (p != null && p.Eliminado == false)
                    {
                        p.Nombre = pe.Nombre;
                        p.Alcance = pe.Alcance;
                        repository.Update(p);
                    }
                    // The redirect happens whether or not a live record was found.
                    return RedirectToAction("Index");
                }
                else
                {
                    ModelState.AddModelErrorList(errores);
                    return View();
                }
            }
            catch (Exception ex)
            {
                ModelState.AddModelError("", ex.Message);
            }
            return View();
        }


        public IActionResult Eliminar(int id)
        {
            var repository = new ProcesosEstrategicosRepository(context);
            var pe = repository.GetById(id);
            // The same rule as in Editar applies: deleted or unknown processes never reach the
            // confirmation page.
            if (pe == null || pe.Eliminado == true)
            {    
                return RedirectToAction("Index");
            }
            else
            {
                return View(pe);
            }
        }

        [HttpPost]
        public IActionResult Eliminar(Procesosestrategico pr)
        {
            try
            {
                ProcesosEstrategicosRepository repository = new ProcesosEstrategicosRepository(context);
                var p = repository.GetById(pr.Id);
                // The check against Eliminado makes a repeated post harmless, because the second
                // one finds the flag already set and only redirects.
                if (p != null && p.Eliminado == false)
                {
                    // This is a soft delete: the row stays, marked as deleted.
                    p.Eliminado = true;
                    repository.Update(p);
                }
                return RedirectToAction("Index");
            }
            catch (Exception ex)
            {
                ModelState.AddModelError("", ex.Message);
                return View();
            }
        }



    }
}
