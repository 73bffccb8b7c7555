/*
 * Handles the operational processes that belong to one strategic process. Every list, and every
 * redirect after saving, is keyed by the parent's Id. Index gets the parent along with its
 * operational processes; the add form is pre-linked to the parent from the route id. Edits and
 * deletes reload the stored record before changing it. Missing records go back to the strategic
 * list, and soft-deleted ones go back to their parent's list.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SGI2.Models;
using SGI2.Repositories;
using Microsoft.AspNetCore.Authorization;
using SGI2.Models.ViewModels;

namespace SGI2.Controllers
{
    /// <summary>
    /// Only users in the Departamento or the Administrador role can reach these actions.
    /// </summary>
    [Authorize(Roles = "Departamento, Administrador")]

    public class ProcesosOperativosController : Controller
    {
        public sgidb3Context context { get; set; }

        public ProcesosOperativosController(sgidb3Context context)
        {
            this.context = context;
        }

        public IActionResult Index(int id)
        {
            var vm = new ProcesoEstategicoConOperativosViewModel();
            var repository = new ProcesosEstrategicosRepository(context);
            // The route id names the strategic process, not an operational one. Its
            // Procesooperativos collection fills the list.
            var procesoEstrategico = repository.GetByProcesoEstrategicoOperativos(id);

            // There is no null check: an unknown id makes this read throw.
            vm.IdProcEst = procesoEstrategico.Id;
            vm.NombreProcEst = procesoEstrategico.Nombre;
            vm.ProcesosOperativos = procesoEstrategico.Procesooperativos;
            return View(vm);
        }

        [HttpGet]
        public IActionResult Agregar(int id)
        {
            var procesoOperativo = new Procesooperativo();
            var repository = new ProcesosEstrategicosRepository(context);
            // Both the foreign key and the navigation object are set, so the form can show the
            // parent's data and post the key back.
            procesoOperativo.IdProcesoEstrategico = id;
            procesoOperativo.IdProcesoEstrategicoNavigation = repository.GetById(id);
            return View(procesoOperativo);
        }

        [HttpPost]
        public IActionResult Agregar(Procesooperativo pr)
        {
            var repository = new ProcesosOperativosRepository(context);
            try
            {
                // When the model is valid, it is inserted and the user returns to the parent's
                // list, using the IdProcesoEstrategico from the form.
                if(repository.Validate(pr, out List<string> errores))
                {
                    repository.Insert(pr);
                    return RedirectToAction("Index", new { id = pr.IdProcesoEstrategico });
                }
                else
                {
                    foreach (var item in errores)
                    {
                        this.ModelState.AddModelError("", item);
                    }
                    // Each validation message becomes a model-level error, and the form is shown
                    // again with the posted values.
                    return View(pr);
                }
            }
            catch (Exception ex)
            {
                ModelState.AddModelError("", ex.Message);
                return View(pr);
            }
           
        }
        
        [HttpGet]
        public IActionResult Editar(int id)
        {
            var repository = new ProcesosOperativosRepository(context);
            var procesoOperativo = repository.GetByProcesoOperativo(id);
            
            if (procesoOperativo == null || procesoOperativo.Eliminado == true)
            {
                // A null record has no parent Id, so it falls back to the strategic list. A
                // deleted record returns to its own parent's list.
                return procesoOperativo == null ? RedirectToAction("Index", "ProcesosEstrategicos") : RedirectToAction("Index", new { id = procesoOperativo.IdProcesoEstrategico });
            }
            else
            {
                return View(procesoOperativo);
            }
        }

        [HttpPost]
        public IActionResult Editar(Procesooperativo po)
        {
            try
            {
                ProcesosOperativosRepository repository = new ProcesosOperativosRepository(context);
                if (repository.Validate(po, out List<string> errores))
                {
                    // The stored record is reloaded, and only Entrada, Proceso and Salida are
                    // copied. IdProcesoEstrategico and Eliminado keep their stored values, so an
                    // edit cannot move a process to another parent.
                    var p = repository.GetByProcesoOperativo(po.Id);
                    if (p != null && p.Eliminado == false)
                    {
                        p.Entrada = po.Entrada;
                        p.Proceso = po.Proceso;
                        p.Salida = po.Salida;
                        repository.Update(p);
                    }
                    // The redirect uses the posted parent Id, and it happens even when the record
                    // was missing or deleted.
                    return RedirectToAction("Index", new { id = po.IdProcesoEstrategico });
                }
                else
                {
                    ModelState.AddModelErrorList(errores);
                    return View(po);
                }
            }
            catch (Exception ex)
            {
                ModelState.AddModelError("", ex.Message);
            }
            // This line is reached only after an exception, with its message added to ModelState.
            return View(po);
        }

        public IActionResult Eliminar(int id)
        {
            var repository = new ProcesosOperativosRepository(context);
            var po = repository.GetByProcesoOperativo(id);
            if (po == null || po.Eliminado == true)
            {
                // The same fallback applies as in the Editar GET: missing records go to the
                // strategic list, and deleted ones go to their parent's list.
                return po == null ? RedirectToAction("Index", "ProcesosEstrategicos") : RedirectToAction("Index", new { id = po.IdProcesoEstrategico });
            }
            else
            {
                return View(po);
            }
        }

        [HttpPost]
        public IActionResult Eliminar(Procesooperativo pr)
        {
            try
            {
                ProcesosOperativosRepository repository = new ProcesosOperativosRepository(context);
                var p = repository.GetByProcesoOperativo(pr.Id);
                if (p != null && p.Eliminado == false)
                {
                    // This is a soft delete: the row stays, flagged, and the actions here stop
                    // offering it.
                    p.Eliminado = true;
                    repository.Update(p);
                }
                return RedirectToAction("Index", new { id = pr.IdProcesoEstrategico });
            }
            catch (Exception ex)
            {
                ModelState.AddModelError("", ex.Message);
                // The error view gets no model object, only ModelState with the message.
                return View();
            }
        }
    }
}
