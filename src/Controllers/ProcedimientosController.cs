/*
 * Manages the documents of an operational process: listing them, adding one with an uploaded file,
 * replacing its file or description, and soft-deleting it along with its file. Each action creates
 * its own repository over the context injected through the constructor. The host environment
 * supplies the web root, and uploaded files are kept under its Documentos folder. A file is named
 * after the record's Id plus the upload's extension, so the record must be inserted before its
 * file can be written. The relative path stored in Archivo is what deletion resolves back to a
 * file on disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using SGI2.Models.ViewModels;
using SGI2.Repositories;
using SGI2.Models;
using System.IO;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;

namespace SGI2.Controllers
{
    /// <summary>
    /// Users in either the Departamento or the Administrador role can reach every action in this
    /// controller.
    /// </summary>
    [Authorize(Roles = "Departamento, Administrador")]
    public class ProcedimientosController : Controller
    {
       

        /// <summary>
        /// Provides WebRootPath, the folder that the relative paths stored in Archivo are resolved
        /// against.
        /// </summary>
        public IWebHostEnvironment HostEnvironment { get; set; }
        public SGI2.Models.sgidb3Context context { get; set; }
        public ProcedimientosController(SGI2.Models.sgidb3Context context, IWebHostEnvironment env)
        {
            this.context = context;
            this.HostEnvironment = env;
        }
        /// <summary>
        /// Loads the operational process with the given id, with its strategic process and
        /// documents, and copies them into the view model. The blank Procedimiento is preset with
        /// IdProceso so that a new document belongs to this process. If the repository returns
        /// null, the first property read throws.
        /// </summary>
        public IActionResult Index(int id)
        {
            var m = new ProcedimientosViewModel();
            var repository = new ProcesosOperativosRepository(context);
            var po = repository.GetByProcesoOperativoDocumentos(id);
            m.IdProcesoOperativo = po.Id;
            m.NombreProcesoEstrategico = po.IdProcesoEstrategicoNavigation.Nombre;
            m.NombreProcesoOperativo = po.Proceso;
            m.Procedimientos = po.Procedimientos;
            m.Procedimiento = new Models.Procedimiento { IdProceso = m.IdProcesoOperativo };
            return View(m);
        }

        /// <summary>
        /// Builds the same header data as Index but leaves out the document list, which the add
        /// form does not need.
        /// </summary>
        [HttpGet]
        public IActionResult Agregar(int id)
        {
            var m = new ProcedimientosViewModel();
            var repository = new ProcesosOperativosRepository(context);
            var po = repository.GetByProcesoOperativoDocumentos(id);
            m.IdProcesoOperativo = po.Id;
            m.NombreProcesoEstrategico = po.IdProcesoEstrategicoNavigation.Nombre;
            m.NombreProcesoOperativo = po.Proceso;
            m.Procedimiento = new Models.Procedimiento { IdProceso = m.IdProcesoOperativo };
            return View(m);
        }
       
        /// <summary>
        /// Steps run in a fixed order: check the file, validate, insert with an empty Archivo,
        /// write the file under the new Id, then update Archivo. For example, Id 42 and
        /// "manual.pdf" give the file wwwroot/Documentos/42.pdf and the stored path
        /// "Documentos/42.pdf".
        /// </summary>
        [HttpPost]
        public IActionResult Agregar(ProcedimientosViewModel vm, IFormFile file1)
        {
            try
            {
                // A missing file is rejected before validation, so no record is inserted without a
                // document.
                if (file1 == null)
                {
                    this.ModelState.AddModelError("", "Seleccione un archivo para registrar el documento");
                    return View(vm);
                }
                else if (!new ConfiguracionRepository(context).ExtensionPermitida(file1.FileName))
                {
                    // ExtensionPermitida judges the upload by its file name. A rejected extension
                    // returns the form before the database is touched.
                    this.ModelState.AddModelError("", "El tipo de archivo no está permitido.");
                    return View(vm);
                }
                else
                {
                    var repository = new ProcedimientosRepository(context);
                    if (repository.Validate(vm.Procedimiento, out List<string> errores))
                    {
                        vm.Procedimiento.FechaModificacion = DateTime.Now;
                        // The real path depends on the Id, which the code reads only after Insert.
                        // Until then Archivo holds an empty string.
                        vm.Procedimiento.Archivo = "";
                        repository.Insert(vm.Procedimiento);

                        // CreateDirectory does nothing when the folder already exists, so it is
                        // safe to call on every upload.
                        Directory.CreateDirectory(this.HostEnvironment.WebRootPath + "/Documentos");
                        var rutaBackEnd = this.HostEnvironment.WebRootPath + "/Documentos/" + vm.Procedimiento.Id.ToString() + Path.GetExtension(file1.FileName);
                        var rutaFrontEnd = "Documentos/" + vm.Procedimiento.Id.ToString() + Path.GetExtension(file1.FileName);
                        // File.Create replaces any existing file at this path. A later upload for
                        // the same Id and extension therefore overwrites the earlier one.
                        using var f = System.IO.File.Create(rutaBackEnd);
                        file1.CopyTo(f);
                        // Closing the stream here finishes the write before the record update. The
                        // using declaration alone would keep the stream open until the method
                        // returns.
                        f.Close();
                        //Guardar la referencia al procedimiento actualizada.
                        vm.Procedimiento.Archivo = rutaFrontEnd;
                        // A second save is needed to store the Id-based path, because that path
                        // was unknown at insert time.
                        repository.Update(vm.Procedimiento);
                        return RedirectToAction("Index", new { id = vm.IdProcesoOperativo });
                    }
                    else
                    {
                        // Each validation message goes to the model-level errors, and the form is
                        // shown again.
                        foreach (var item in errores)
                        {
                            this.ModelState.AddModelError("", item);
                        }
                        return View(vm);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception's message is shown as a form error instead of leaving the page.
                ModelState.AddModelError("", ex.Message);
                return View(vm);
            }
        }

        /// <summary>
        /// Shows the delete confirmation only for a record that exists and is not yet flagged as
        /// deleted.
        /// </summary>
        [HttpGet]
        public IActionResult Eliminar(int id)
        {
            ProcedimientosRepository repository = new ProcedimientosRepository(context);
            var p = repository.GetByIdProcedimiento(id);
            // When no record is found, there is no IdProceso to return to, so the user is sent to
            // the strategic processes list.
            if (p == null)
            {
                //Puse este retorno para cuando el procedimiento en la vista aún no se ha guardado;
                return RedirectToAction("Index", "ProcesosEstrategicos");
            }
            else
            {   //si el procedimiento tiene la variable eliminado en true, redireccionar a la vista principal.
                if (p.Eliminado == true)
                {
                    return RedirectToAction("Index", new { id = p.IdProceso });
                }
                return View(p);
            }
        }

        /// <summary>
        /// Only the Id of the posted object is used for the lookup. IdProceso is used only for the
        /// redirect target.
        /// </summary>
        [HttpPost]
        public IActionResult Eliminar(Procedimiento pr)
        {
            try
            {
                ProcedimientosRepository repository = new ProcedimientosRepository(context);
                var p = repository.GetByIdProcedimiento(pr.Id);
                if (p != null && p.Eliminado == false)
                {
                    // The web root is normalised to end with a separator. Without it, a root of
                    // "/app/wwwroot" would also match "/app/wwwroot2/...".
                    string raiz = Path.GetFullPath(this.HostEnvironment.WebRootPath);
                    if (!raiz.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        raiz += Path.DirectorySeparatorChar;
                    // Resolves the stored relative path against the web root. For example,
                    // "Documentos/42.pdf" gives "/app/wwwroot/Documentos/42.pdf", which starts
                    // with the root and is deleted if it exists. An empty Archivo resolves to the
                    // root folder itself, and File.Exists is false for a folder, so nothing is
                    // deleted.
                    string rutaDocumento = Path.GetFullPath(this.HostEnvironment.WebRootPath + "/" + p.Archivo);
                    if (rutaDocumento.StartsWith(raiz, StringComparison.OrdinalIgnoreCase) && System.IO.File.Exists(rutaDocumento))
                        System.IO.File.Delete(rutaDocumento);
                    // The row is kept and only flagged, so later lookups still find it and the
                    // other actions turn it away.
                    p.Eliminado = true;
                    repository.Update(p);
                }
                return RedirectToAction("Index", new { id = pr.IdProceso });
            }
            catch (Exception ex)
            {
                ModelState.AddModelError("", ex.Message);
                // On an error, the confirmation view is shown again with the posted object.
                return View(pr);
            }
        }

        [HttpGet]
        public IActionResult Editar(int id)
        {
           
            ProcedimientosRepository repository = new ProcedimientosRepository(context);
            var p = repository.GetByIdProcedimiento(id);
            if (p == null)
            {
                // A missing record has no parent process to return to, so the user falls back to
                // the strategic processes list.
                return RedirectToAction("Index", "ProcesosEstrategicos");
            }
            else
            {
                if (p.Eliminado == true)
                {
                    return RedirectToAction("Index", new { id = p.IdProceso });
                }
                //La primera vez que se abre el procedimiento, se le cambia la direccion de la ruta a la correcta
                if (!p.Archivo.Contains(id.ToString()))
                {
                    // This branch runs when Archivo does not contain the Id as text. Contains
                    // tests for a substring, so for Id 4 the path "Documentos/42.pdf" counts as
                    // already correct and is left alone.
                    string rutaAnterior = this.HostEnvironment.WebRootPath + "/" + p.Archivo;
                    if (System.IO.File.Exists(rutaAnterior))
                    {
                        string rutaNueva = this.HostEnvironment.WebRootPath + "/Documentos/" + p.Id.ToString() + Path.GetExtension(rutaAnterior);
                        // File.Move without the overwrite flag throws if rutaNueva already exists.
                        // This GET action has no catch around it.
                        System.IO.File.Move(rutaAnterior,rutaNueva);
                        p.Archivo = "Documentos/" + p.Id.ToString() + Path.GetExtension(rutaAnterior);
                    }
                    else
                    {
                        // When the old file is not on disk, Archivo is cleared, so the record no
                        // longer points at a missing file.
                        p.Archivo = "";
                    }
                    // The record is saved only when its path was rewritten. An ordinary open of
                    // the form writes nothing.
                    repository.Update(p);
                }
                return View(p);
            }       
        }

        /// <summary>
        /// The posted object is validated, and then the stored record is reloaded. Only
        /// Descripcion, FechaModificacion and, when a file is sent, Archivo are copied onto it.
        /// </summary>
        [HttpPost]
        public IActionResult Editar(Models.Procedimiento pr, IFormFile file1)
        {
            try
            {
                ProcedimientosRepository repository = new ProcedimientosRepository(context);
                if (repository.Validate(pr, out List<string> errores))
                {
                    var po = repository.GetByIdProcedimiento(pr.Id);
                    if (po != null && po.Eliminado == false  )
                    {
                        if (file1 != null)
                        {
                            if (!new ConfiguracionRepository(context).ExtensionPermitida(file1.FileName))
                            {
                                ModelState.AddModelError("", "El tipo de archivo no está permitido.");
                                // A rejected extension returns the form before anything is written
                                // to disk or saved.
                                return View(pr);
                            }
                            Directory.CreateDirectory(this.HostEnvironment.WebRootPath + "/Documentos");
                            // The file is named from the stored record's Id, not the posted one.
                            // The old file is replaced only when the new extension is the same.
                            var rutaBackEnd = this.HostEnvironment.WebRootPath + "/Documentos/" + po.Id.ToString() + Path.GetExtension(file1.FileName);
                            var rutaFrontEnd = "Documentos/" + po.Id.ToString() + Path.GetExtension(file1.FileName);
                            using var f = System.IO.File.Create(rutaBackEnd);
                            file1.CopyTo(f);
                            f.Close();
                            po.Archivo = rutaFrontEnd;
                        }
                        po.Descripcion = pr.Descripcion;
                        po.FechaModificacion = DateTime.Now;
                        repository.Update(po);
                    }
                    // The redirect also happens when the record is missing or already deleted, in
                    // which case nothing is changed.
                    return RedirectToAction("Index", new { id = pr.IdProceso });
                   
                    
                }
                else
                {
                    // The validation messages are passed to ModelState, and the form is shown
                    // again with the posted object.
                    ModelState.AddModelErrorList(errores);
                    return View(pr);
                }
            }
            catch(Exception ex)
            {
                ModelState.AddModelError("", ex.Message);
            }
            // This line is reached only after an exception, with its message already added as an
            // error.
            return View(pr);
        }
    }
}
