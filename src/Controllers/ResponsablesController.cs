/*
 * Assigns departments as responsables for evidences. The index groups all evidences by their
 * process. The assignment form lists every department with a checkbox, ticked when that department
 * is already responsible. The POST compares the ticks with the stored rows, adding or removing
 * only the differences, and then saves once.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SGI2.Models;
using SGI2.Models.ViewModels;
using SGI2.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SGI2.Controllers
{
    /// <summary>
    /// Only users in the Departamento or the Administrador role can reach these actions.
    /// </summary>
    [Authorize(Roles = "Departamento, Administrador")]
    public class ResponsablesController : Controller
    {
        public sgidb3Context Context { get; set; }
        public ResponsablesController(sgidb3Context context)
        {
            this.Context = context;
        }
        public IActionResult Index()
        {
            var repository = new ResponsablesRepository(Context);
            // The grouping key is the navigation object itself, so each group is one process with
            // its evidences. The view receives the groups, not a flat list.
            var evidencias = repository.GetEvidencias().GroupBy(x => x.IdProcesoNavigation);
            return View(evidencias);
        }

        public IActionResult Asignar(int id)
        {
            var repository = new ResponsablesRepository(Context);
            // An unknown evidence id sends the user back to the index instead of showing an empty
            // form.
            var evid = repository.GetEvidencia(id);
            if(evid == null)
            {
                return RedirectToAction("Index");
            }

            var vm = new AsignarResponsablesViewModel();
            
            vm.Proceso = evid.IdProcesoNavigation.Proceso;
            vm.Evidencia = evid.Descripcion;
            vm.IdEvidencia = evid.Id;
            var depRepository = new DepartamentosRepository(this.Context);
            // These are the Ids of the departments already responsible for this evidence. They are
            // used to pre-tick the checkboxes.
            List<int> res = (from x in evid.Responsables
                             select x.IdDepartamento).ToList();
            // Every department gets one row, with Responsable true when its Id is in res. For
            // example, with responsables 2 and 5 and departments 1, 2 and 3, the flags come out
            // false, true, false.
            vm.Departamentos = (from x in depRepository.GetDepartamentos()
                                select new DepartamentoResponsableViewModel
                                {
                                    Id = x.Id,
                                    Nombre = x.Nombre,
                                    Responsable = res.Contains(x.Id)
                                }).ToList();

            return View(vm);
        }

        [HttpPost]
        public IActionResult Asignar(AsignarResponsablesViewModel vm)
        {
            try
            {
                var repository = new ResponsablesRepository(this.Context);
                // The current rows are loaded once, and each posted tick is compared against them.
                // For example, with 2 stored and ticks on 3 only, a row for 3 is inserted and the
                // row for 2 is deleted. An unchanged department causes no write.
                List<Responsable> responsables = repository.GetResponsablesByEvidencia(vm.IdEvidencia).ToList();
                foreach (var item in vm.Departamentos)
                {
                    if (item.Responsable)
                    {
                        if (!responsables.Any(x => x.IdDepartamento == item.Id))
                        {
                            var r = new Responsable { IdEvidencia = vm.IdEvidencia, IdDepartamento = item.Id };
                            repository.Insert(r);
                        }
                    }

                    if (!item.Responsable)
                    {
                        if (responsables.Any(x => x.IdDepartamento == item.Id))
                        {
                            // The match also requires the evidence Id, so only this evidence's row
                            // is deleted.
                            Responsable res = responsables.FirstOrDefault(x => x.IdDepartamento == item.Id && x.IdEvidencia == vm.IdEvidencia);
                            repository.Delete(res);
                        }

                    }

                }
                // The loop's inserts and deletes are followed by one Save call.
                repository.Save();
                return RedirectToAction("Index");
            }
            catch (Exception ex)
            {
                // When something fails, the error goes into ModelState and the posted view model
                // is shown again.
                this.ModelState.AddModelError(ex);
                return View(vm);
            }
        }

    }
}
