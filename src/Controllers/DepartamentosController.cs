/*
 * Admin-only CRUD for departments, each of which may point to a superior department through
 * IdSuperior. Every action creates a DepartamentosRepository over the injected context and looks
 * records up by Id. Records are never removed: Eliminar only sets the Eliminado flag, and the GET
 * actions send missing or flagged records back to Index. The add form and the edit form both need
 * the full department list, so it is reloaded on every re-display. Stored passwords always go
 * through LoginRepository.CifrarContraseña, either from the posted Clave on creation or from the
 * posted value in CambiarContrasena.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using SGI2.Models.ViewModels;
using SGI2.Repositories;
using SGI2.Models;
using Microsoft.AspNetCore.Authorization;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http;

namespace SGI2.Controllers
{
    [Authorize(Roles = "Administrador")]
    public class DepartamentosController : Controller
    {

        public sgidb3Context context { get; set; }

        public DepartamentosController(sgidb3Context context)
        {
            this.context = context;
        }

        public IActionResult Index()
        {
            DepartamentosRepository dr = new DepartamentosRepository(context);
            return View(dr.GetDepartamentosConSuperiores());
        }


        [HttpGet]
        public IActionResult Agregar()
        {
            DepartamentosViewModel vm = new DepartamentosViewModel();

            DepartamentosRepository dr = new DepartamentosRepository(context);
            // The department list feeds the form, which uses it to choose a superior.
            vm.Departamentos = dr.GetDepartamentos();

            return View(vm);
        }

        [HttpPost]
        public IActionResult Agregar(DepartamentosViewModel vm)
        {
            DepartamentosRepository dr = new DepartamentosRepository(context);
            try
            {
                if (dr.Validate(vm.Departamento, out List<string> errores))
                {
                    // A new department's stored password is derived from its Clave, so its initial
                    // password matches that value.
                    vm.Departamento.Contraseña = LoginRepository.CifrarContraseña(vm.Departamento.Clave);
                    dr.Insert(vm.Departamento);
                    return RedirectToAction("Index");
                }
                else
                {
                    foreach (var item in errores)
                    {
                        ModelState.AddModelError("", item);
                    }
                    // The list is reloaded before re-displaying, because the form needs it again
                    // to render.
                    vm.Departamentos = dr.GetDepartamentos();
                    return View(vm);
                }
            }
            catch (Exception e)
            {

                ModelState.AddModelError("", e.Message);
                vm.Departamentos = dr.GetDepartamentos();
                return View(vm);
            }
        }
        public IActionResult Editar(int id)
        {
            DepartamentosRepository db = new DepartamentosRepository(context);
            Departamento d = db.GetById(id);
            // Missing or soft-deleted departments cannot be edited and lead back to the list.
            if (d == null || d.Eliminado)
            {
                return RedirectToAction("Index");
            }
            DepartamentosViewModel vm = new DepartamentosViewModel();
            vm.Departamento = d;
            vm.Departamentos = db.GetDepartamentos();
            return View(vm);
        }
        [HttpPost]
        public IActionResult Editar(DepartamentosViewModel vm)
        {
            try
            {
                DepartamentosRepository db = new DepartamentosRepository(context);
                if (db.Validate(vm.Departamento, out List<string> errores))
                {
                    // Only Clave, Nombre and IdSuperior are copied onto the stored record, so
                    // Contraseña and Eliminado keep their stored values; an unknown Id still
                    // redirects to Index without saving.
                    Departamento d = db.GetById(vm.Departamento.Id);
                    if (d != null)
                    {
                        d.Clave = vm.Departamento.Clave;
                        d.Nombre = vm.Departamento.Nombre;
                        d.IdSuperior = vm.Departamento.IdSuperior;
                        db.Update(d);
                    }
                    return RedirectToAction("Index");
                }
                else
                {
                    ModelState.AddModelErrorList(errores);
                    vm.Departamentos = db.GetDepartamentos();
                    return View(vm);
                }
            }
            catch (Exception e)
            {
                ModelState.AddModelError(e);
            }
            // Reached only after an exception, this reloads the list with a fresh repository so
            // the form can be re-displayed with the error.
            vm.Departamentos = new DepartamentosRepository(context).GetDepartamentos();
            return View(vm);
        }
        public IActionResult Eliminar(int id)
        {
            DepartamentosRepository db = new DepartamentosRepository(context);
            Departamento d = db.GetById(id);
            if (d == null || d.Eliminado)
            {
                return RedirectToAction("Index");
            }

            return View(d);
        }

        [HttpPost]
        public IActionResult Eliminar(Departamento vm)
        {
            try
            {
                DepartamentosRepository db = new DepartamentosRepository(context);
                Departamento d = db.GetById(vm.Id);
                // Deletion is soft and idempotent: an already flagged or missing department is
                // skipped, and the action redirects to Index either way.
                if (d != null && !d.Eliminado)
                {
                    d.Eliminado = true;
                    db.Update(d);
                }
                return RedirectToAction("Index");
            }
            catch (Exception e)
            {
                ModelState.AddModelError(e);
                // On failure the posted model is shown again with the error instead of
                // redirecting.
                return View(vm);
            }
        }

        public IActionResult CambiarContrasena(int id)
        {
            DepartamentosRepository db = new DepartamentosRepository(context);
            Departamento d = db.GetById(id);
            if (d == null || d.Eliminado)
            {
                return RedirectToAction("Index");
            }

            return View(d);
        }

        [HttpPost]
        public IActionResult CambiarContrasena(Departamento vm)
        {
            try
            {
                DepartamentosRepository db = new DepartamentosRepository(context);
                Departamento d = db.GetById(vm.Id);
                if (d != null && !d.Eliminado)
                {
                    // Only the password is replaced, and only for an existing department that is
                    // not flagged as deleted.
                    d.Contraseña = LoginRepository.CifrarContraseña(vm.Contraseña);
                    db.Update(d);
                }
                return RedirectToAction("Index");
            }
            catch (Exception e)
            {
                ModelState.AddModelError(e);
                return View(vm);
            }
        }
    }
}
