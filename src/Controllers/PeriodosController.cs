/*
 * Lets administrators manage evaluation periods and the non-working days within each one. Periods
 * are never removed: Eliminar only sets the Eliminado flag, and the edit, delete and
 * non-working-day pages send a missing or flagged period back to Index. Each POST validates
 * through the repository, turns the messages into model errors and shows the form again. Before
 * doing so it reloads the data the view needs, such as NombresPeriodo or the owning period,
 * because that data is not posted back. Non-working-day actions return to the Inhabiles list of
 * their period, and the period id for that redirect comes from the posted record.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SGI2.Models;
using SGI2.Models.ViewModels;
using SGI2.Repositories;
using System;
using System.Collections.Generic;

namespace SGI2.Controllers
{
    [Authorize(Roles = "Administrador")]
    public class PeriodosController : Controller
    {
        public sgidb3Context context { get; set; }
        public PeriodosController(sgidb3Context context)
        {
            this.context = context;
        }
        public IActionResult Index()
        {
            PeriodosRepository periodosRepository = new PeriodosRepository(context);
            return View(periodosRepository.GetAll());
        }
        [HttpGet]
        public IActionResult Agregar()
        {
            PeriodosViewModel vm = new PeriodosViewModel();
            PeriodosRepository periodosRepository = new PeriodosRepository(context);
            // The period name options feed the form, and every redisplay of Agregar and Editar
            // loads them again.
            vm.NombresPeriodo = periodosRepository.GetNombresPeriodo();
            return View(vm);
        }
        [HttpPost]
        public IActionResult Agregar(PeriodosViewModel vm)
        {

            PeriodosRepository periodosRepository = new PeriodosRepository(context);
            try
            {
                // On success the period is inserted and the browser returns to the list. On
                // failure each message becomes a model-level error on the same form.
                if (periodosRepository.Validate(vm.Periodo, out List<string> errores))
                {
                    periodosRepository.Insert(vm.Periodo);
                    return RedirectToAction(nameof(Index));
                }
                else
                {
                    foreach (var d in errores)
                    {
                        ModelState.AddModelError("", d);
                    }
                    vm.NombresPeriodo = periodosRepository.GetNombresPeriodo();
                    return View(vm);
                }
            }
            catch (Exception e)
            {
                // An exception is shown as a form error rather than an error page.
                ModelState.AddModelError("", e.Message);
                vm.NombresPeriodo = periodosRepository.GetNombresPeriodo();
                return View(vm);
            }
        }
        public IActionResult Editar(int id)
        {
            PeriodosRepository periodosRepository = new PeriodosRepository(context);
            var per = periodosRepository.GetById(id);
            // A missing period and a soft-deleted one are handled the same way: both send the user
            // back to the list.
            if (per == null || per.Eliminado)
            {
                return RedirectToAction("Index");
            }
            PeriodosViewModel vm = new PeriodosViewModel();
            vm.Periodo = per;
            vm.NombresPeriodo = periodosRepository.GetNombresPeriodo();
            return View(vm);
        }
        [HttpPost]
        public IActionResult Editar(PeriodosViewModel vm)
        {
            try
            {
                PeriodosRepository periodosR = new PeriodosRepository(context);
                // Validation runs on the posted period before the stored one is fetched. If the
                // stored record is then missing or flagged, nothing is saved, but the redirect
                // still happens.
                if (periodosR.Validate(vm.Periodo, out List<string> errores))
                {
                    var per = periodosR.GetById(vm.Periodo.Id);
                    if (per != null && !per.Eliminado)
                    {
                        // Six fields are copied onto the fetched entity, so Id and Eliminado keep
                        // their stored values whatever the form sends.
                        per.Nombre = vm.Periodo.Nombre;
                        per.Año = vm.Periodo.Año;
                        per.Final = vm.Periodo.Final;
                        per.Inicio = vm.Periodo.Inicio;
                        per.ToleranciaCargaDias = vm.Periodo.ToleranciaCargaDias;
                        per.ToleranciaAutorizacionDias = vm.Periodo.ToleranciaAutorizacionDias;
                        periodosR.Update(per);
                    }
                        
                    return RedirectToAction(nameof(Index));
                }
                else
                {
                    ModelState.AddModelErrorList(errores);
                    vm.NombresPeriodo = periodosR.GetNombresPeriodo();
                    return View(vm);
                }
            }
            catch (Exception e)
            {
                ModelState.AddModelError(e);
            }
            // Reached only after an exception. A new repository reloads the name list so the form
            // can show the error.
            vm.NombresPeriodo = new PeriodosRepository(context).GetNombresPeriodo();
            return View(vm);
        }
        public IActionResult Eliminar(int id)
        {
            PeriodosRepository periodosRepository = new PeriodosRepository(context);
            var per = periodosRepository.GetById(id);
            if (per == null || per.Eliminado)
            {
                return RedirectToAction("Index");
            }
            return View(per);
        }
        [HttpPost]
        public IActionResult Eliminar(Periodo p)
        {
            try
            {
                PeriodosRepository periodosR = new PeriodosRepository(context);
                var per = periodosR.GetById(p.Id);
                if (per != null && !per.Eliminado)
                {
                    // The row stays and only the flag changes. Posting the same id again finds it
                    // flagged and just redirects.
                    per.Eliminado = true;
                    periodosR.Update(per);
                }
                return RedirectToAction(nameof(Index));
            }
            catch (Exception e)
            {
                ModelState.AddModelError(e);
                // On failure the view gets the posted period rather than one reloaded from the
                // database.
                return View(p);
            }
        }
        [HttpGet]
        public IActionResult Inhabiles(int id)
        {
            PeriodosRepository periodosRepository = new PeriodosRepository(context);
            var per = periodosRepository.GetById(id);
            if (per == null || per.Eliminado)
            {
                return RedirectToAction(nameof(Index));
            }
            InhabilesViewModel vm = new InhabilesViewModel();
            vm.Periodo = per;
            // The period and its non-working days go to the view together.
            vm.Inhabiles = periodosRepository.GetInhabilesByPeriodo(id);
            return View(vm);
        }
        public IActionResult AgregarInhabil(int id)
        {
            PeriodosRepository r = new PeriodosRepository(context);
            var per = r.GetById(id);
            if (per == null || per.Eliminado)
            {
                return RedirectToAction(nameof(Index));
            }
            InhabilesViewModel vm = new InhabilesViewModel();
            vm.Periodo = per;
            return View(vm);
        }
        [HttpPost]
        public IActionResult AgregarInhabil(InhabilesViewModel vm)
        {
            PeriodosRepository r = new PeriodosRepository(context);
            try
            {
                // The period id is copied onto the new record before validation, so validation and
                // insert both see which period it belongs to.
                vm.Inhabil.IdPeriodo = vm.Periodo.Id;
                if (r.Validate(vm.Inhabil, out List<string> errores))
                {
                    r.Insert(vm.Inhabil);
                    return RedirectToAction(nameof(Inhabiles), new { id = vm.Inhabil.IdPeriodo });
                }
                else
                {
                    foreach (var d in errores)
                    {
                        ModelState.AddModelError("", d);
                    }
                    // The period is reloaded by the record's IdPeriodo so the form can show it
                    // again.
                    var per = r.GetById(vm.Inhabil.IdPeriodo);
                    vm.Periodo = per;
                    return View(vm);
                }
            }
            catch (Exception e)
            {
                ModelState.AddModelError("", e.Message);
                var per = r.GetById(vm.Inhabil.IdPeriodo);
                vm.Periodo = per;
                return View(vm);
            }
        }

        public IActionResult EditarInhabil(int id)
        {
            PeriodosRepository r = new PeriodosRepository(context);
            // Looked up by the non-working day's own id; its period is then loaded through
            // IdPeriodo for display.
            var ina = r.GetInhabil(id);
            if (ina == null)
            {
                return RedirectToAction(nameof(Index));
            }
            var per = r.GetById(ina.IdPeriodo);
            InhabilesViewModel vm = new InhabilesViewModel();
            vm.Periodo = per;
            vm.Inhabil = ina;
            return View(vm);
        }
        [HttpPost]
        public IActionResult EditarInhabil(InhabilesViewModel vm)
        {
            PeriodosRepository r = new PeriodosRepository(context);
            try
            {
                var ina = r.GetInhabil(vm.Inhabil.Id);
                if (ina == null)
                {
                    return RedirectToAction(nameof(Index));
                }
                // Validation checks the posted values. Only Descripcion, FechaInicio and
                // FechaTermino are then copied onto the stored record, so its stored IdPeriodo
                // stays unchanged.
                if (r.Validate(vm.Inhabil, out List<string> errores))
                {
                    ina.Descripcion = vm.Inhabil.Descripcion;
                    ina.FechaInicio = vm.Inhabil.FechaInicio;
                    ina.FechaTermino = vm.Inhabil.FechaTermino;

                    r.Update(ina);
                    // The redirect uses the IdPeriodo sent by the form, not the stored one.
                    return RedirectToAction(nameof(Inhabiles), new { id = vm.Inhabil.IdPeriodo });
                }
                else
                {
                    foreach (var d in errores)
                    {
                        ModelState.AddModelError("", d);
                    }
                    vm.Periodo = r.GetById(vm.Inhabil.IdPeriodo);
                    return View(vm);
                }
            }
            catch (Exception e)
            {
                ModelState.AddModelError("", e.Message);
                var per = r.GetById(vm.Inhabil.IdPeriodo);
                vm.Periodo = per;
                return View(vm);
            }
        }

        public IActionResult EliminarInhabil(int id)
        {
            PeriodosRepository r = new PeriodosRepository(context);
            var ina = r.GetInhabil(id);
            if (ina == null)
            {
                return RedirectToAction(nameof(Index));
            }
            var per = r.GetById(ina.IdPeriodo);
            InhabilesViewModel vm = new InhabilesViewModel();
            vm.Periodo = per;
            vm.Inhabil = ina;
            return View(vm);
        }
        [HttpPost]
        public IActionResult EliminarInhabil(InhabilesViewModel vm)
        {
            PeriodosRepository r = new PeriodosRepository(context);
            try
            {
                var ina = r.GetInhabil(vm.Inhabil.Id);
                if (ina == null)
                {
                    return RedirectToAction(nameof(Index));
                }
                // Unlike a period, a non-working day is passed to the repository's Delete rather
                // than flagged.
                r.Delete(ina);
                // Returns to the list of the period named in the posted form.
                return RedirectToAction(nameof(Inhabiles), new { id = vm.Inhabil.IdPeriodo });
            }
            catch (Exception e)
            {
                ModelState.AddModelError("", e.Message);
                var per = r.GetById(vm.Inhabil.IdPeriodo);
                vm.Periodo = per;
                return View(vm);
            }
        }
    }
}
