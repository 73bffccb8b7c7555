/*
 * Manages user accounts, limited by the caller's role. Administrators see and change every user.
 * Users in the Departamento role work only with users whose IdDepartamento equals the number in
 * their "Id" claim. GET actions apply this rule inline, and POST actions apply it through
 * EsDeMiDepartamento. Deptos builds the department list for the forms, and it also limits which
 * department a new or edited user may be given. Passwords are stored in Contraseña as the result
 * of LoginRepository.CifrarContraseña.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SGI2.Models;
using SGI2.Repositories;
using SGI2.Models.ViewModels;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Authorization;

namespace SGI2.Controllers
{
    /// <summary>
    /// Only users in the Departamento or the Administrador role can reach these actions.
    /// </summary>
    [Authorize(Roles = "Departamento, Administrador")]
    public class UsuariosController : Controller
    {
        public sgidb3Context Context { get; set; }
        public UsuariosController(sgidb3Context context)
        {
            Context = context;

        }
        public IActionResult Index()
        {


            // The "Id" claim is read before the role check, so administrators also need a numeric
            // Id claim here.
            var claim = User.Claims.FirstOrDefault(x => x.Type == "Id");
            var idDepto = Convert.ToInt32(claim.Value);
            var repository = new UsuariosRepository(Context);
            //Si no es admin solo puede ver los usuarios de su departamento
            if (User.IsInRole("Administrador"))
            {
                return View(repository.GetUsuarios());
            }
            // A non-administrator sees only the users of the department taken from the claim.
            return View(repository.GetByDepartamento(idDepto));
        }

       

        public IActionResult Agregar()
        {
            var vm = new UserViewModel();
            // The department choices come from Deptos, so a department user is offered only the
            // departments Deptos allows for them.
            vm.Departamentos = Deptos();
            return View(vm);

        }

        [HttpPost]
        public IActionResult Agregar(UserViewModel u)
        {
            try
            {
                UsuariosRepository repository = new UsuariosRepository(Context);
                // A posted department outside the allowed list ends the request with a redirect
                // and no message. This check runs before validation.
                if (!Deptos().Any(x => x.Id == u.Usuario.IdDepartamento))
                    return RedirectToAction("Index");
                if (repository.Validate(u.Usuario, out List<string> errores))
                {
                    // Contraseña gets the result of CifrarContraseña applied to Clave. A new
                    // account is stored with Eliminado set to false.
                    u.Usuario.Contraseña = LoginRepository.CifrarContraseña(u.Usuario.Clave);
                    u.Usuario.Eliminado = false;

                    repository.Insert(u.Usuario);
                    return RedirectToAction("Index");
                }
                else
                {

                    ModelState.AddModelErrorList(errores);
                    // Departamentos is rebuilt before the form is shown again, so the dropdown
                    // still has its options.
                    u.Departamentos = Deptos();
                    return View(u);
                }
            }
            catch (Exception ex)
            {
                ModelState.AddModelError(ex);
                u.Departamentos = Deptos();
                return View(u);
            }
        }

        public IActionResult Editar(int id)
        {
            var repository = new UsuariosRepository(Context);
            var user = repository.GetById(id);
            if (user == null)
            {
                return RedirectToAction("Index");
            }
            var vm = new UserViewModel();
            vm.Usuario = user;
            // The same rule as in EsDeMiDepartamento applies: administrators may edit anyone, and
            // department users may edit only users with their own IdDepartamento.
            var claim = User.Claims.FirstOrDefault(x => x.Type == "Id");
            var idDepto = Convert.ToInt32(claim.Value);
            //Si tengo un departamento o admin solo puedo editarlo si es de mi departamento
            if (User.IsInRole("Administrador") || (User.IsInRole("Departamento") && user.IdDepartamento == idDepto))
            {
                vm.Departamentos = Deptos();
                return View(vm);
            }
            else
            {
                return RedirectToAction("Index");
            }

        }
        [HttpPost]
        public IActionResult Editar(UserViewModel u)
        {
            try
            {
                var repository = new UsuariosRepository(Context);
                if (repository.Validate(u.Usuario, out List<string> errores))
                {
                    var us = repository.GetById(u.Usuario.Id);
                    // Two checks must both pass: the caller may manage the stored user, and the
                    // new department is in Deptos. For example, a caller whose claim is 3 moving a
                    // user to department 5 is redirected without saving whenever Deptos does not
                    // list department 5.
                    if (!EsDeMiDepartamento(us) || !Deptos().Any(x => x.Id == u.Usuario.IdDepartamento))
                        return RedirectToAction("Index");
                    // Only these four fields are copied from the form. Contraseña and Eliminado
                    // keep their stored values.
                    us.Correo = u.Usuario.Correo;
                    us.Clave = u.Usuario.Clave;
                    us.Nombre = u.Usuario.Nombre;
                    us.IdDepartamento = u.Usuario.IdDepartamento;
                    repository.Update(us);
                    return RedirectToAction("Index");
                }
                else
                {
                    ModelState.AddModelErrorList(errores);
                    u.Departamentos = Deptos();
                    return View(u);
                }
            }
            catch (Exception ex)
            {
                ModelState.AddModelError(ex);
                u.Departamentos = Deptos();
                return View(u);
            }

        }

        public IActionResult Eliminar(int id)
        {
            var repository = new UsuariosRepository(Context);
            var user = repository.GetById(id);
            if (user == null)
            {
                return RedirectToAction("Index");
            }
            // The claim value is the caller's department number. It is compared with the target
            // user's IdDepartamento.
            var claim = User.Claims.FirstOrDefault(x => x.Type == "Id");
            //Obtenemos el Id del departamento del usuario
            var idDepto = Convert.ToInt32(claim.Value);
            //Si tengo un departamento o admin solo puedo eliminarlo si es de mi departamento
            if (User.IsInRole("Administrador") || (User.IsInRole("Departamento") && user.IdDepartamento == idDepto))
            {
                return View(user);
            }
            else
            {
                return RedirectToAction("Index");
            }

        }
        [HttpPost]
        public IActionResult Eliminar(Usuario u)
        {
            try
            {
                var repository = new UsuariosRepository(Context);
                var user = repository.GetById(u.Id);
                // The department rule is checked again on POST, so the confirmation page is not
                // the only barrier.
                if (user != null && EsDeMiDepartamento(user))
                {
                    // The account is soft-deleted: the row stays and is flagged.
                    user.Eliminado = true;
                    repository.Update(user);
                }
                return RedirectToAction("Index");
            }
            catch (Exception ex)
            {
                ModelState.AddModelError(ex);
                return View(u);
            }
        }

        public IActionResult CambiarContrasena(int id)
        {
            var repository = new UsuariosRepository(Context);
            var user = repository.GetById(id);
            if (user == null)
            {
                return RedirectToAction("Index");
            }
            var claim = User.Claims.FirstOrDefault(x => x.Type == "Id");
            //Obtenemos el Id del departamento del usuario
            var idDepto = Convert.ToInt32(claim.Value);
            //Si tengo un departamento o admin solo puedo cambiar su contraseña si es de mi departamento
            if (User.IsInRole("Administrador") || (User.IsInRole("Departamento") && user.IdDepartamento == idDepto))
            {
                return View(user);
            }
            else
            {
                return RedirectToAction("Index");
            }

        }
        [HttpPost]
        public IActionResult CambiarContrasena(Usuario u, string password)
        {
            try
            {
                var repository = new UsuariosRepository(Context);
                var user = repository.GetById(u.Id);
                if (user != null && EsDeMiDepartamento(user))
                {
                    // The new password comes from the separate password field, not from the posted
                    // Usuario. It is passed through CifrarContraseña before it is stored.
                    user.Contraseña = LoginRepository.CifrarContraseña(password);
                    repository.Update(user);
                }
                return RedirectToAction("Index");
            }
            catch (Exception ex)
            {
                ModelState.AddModelError(ex);
                return View(u);
            }
        }

        //Un departamento solo cambia a los usuarios de su departamento; el administrador, a cualquiera
        private bool EsDeMiDepartamento(Usuario user)
        {
            // FirstOrDefault yields null when there is no "Id" claim, and reading Value then
            // throws. The calling POST actions catch this and show it as a model error.
            var idDepto = Convert.ToInt32(User.Claims.FirstOrDefault(x => x.Type == "Id").Value);
            return User.IsInRole("Administrador") || (User.IsInRole("Departamento") && user.IdDepartamento == idDepto);
        }

        /// <summary>
        /// Administrators get every department; the role is accepted as either "Admin" or
        /// "Administrador". All other callers get GetDepartamentos called with their claim's
        /// department number.
        /// </summary>
        public IEnumerable<Departamento> Deptos()
        {
            var repository = new DepartamentosRepository(Context);
            if (User.IsInRole("Admin") || User.IsInRole("Administrador"))
            {
                return repository.GetDepartamentos();
            }
            var claim = User.Claims.FirstOrDefault(x => x.Type == "Id");
            var idDepto = Convert.ToInt32(claim.Value);
            return repository.GetDepartamentos(idDepto);

        }

    }
}
