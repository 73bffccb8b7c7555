/*
 * Reads and writes uploaded evidence records (Evidenciascargada) through the inherited EF Core
 * Context, eager-loading related evidence, process, department, user, history and comment data for
 * the callers. Query methods that return IEnumerable hand back an unexecuted query, so the
 * database is hit only when the caller enumerates it, and again on each enumeration, while the
 * context is still alive. The two Validar overloads collect every error message they find rather
 * than stopping at the first one, and report success only when the list stays empty. Insert,
 * DeleteEvidencia and Comentar call SaveChanges right away, so each call commits on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using SGI2.Models;
using SGI2.Models.ViewModels;

namespace SGI2.Repositories
{
    public class EvidenciasCargadasRepository : Repository<Evidenciascargada>
    {
        public EvidenciasCargadasRepository(sgidb3Context context) : base(context)
        {
        }

        public Evidenciascargada GetEvidenciaById(int id)
        {
            // Loads the record with its evidence and that evidence's process, both departments'
            // navigations, history and comments, so callers such as DeleteEvidencia can walk those
            // collections; returns null when no row has this Id.
            var entidad = Context.Evidenciascargadas.Include(x => x.IdEvidenciaNavigation).Include(x => x.DepartamentoNavigation).Include(x => x.IdEvidenciaNavigation.IdProcesoNavigation).Include(x => x.Evidenciahistorials).Include(x => x.Comentarios).Include(x => x.UsuarioNavigation).FirstOrDefault(x => x.Id == id);

            return entidad;
        }

        public IEnumerable<Evidenciascargada> GetByUsuarioPeriodo(int usuario, int periodo)
        {
            var evidenciascargadas =
                Context.Evidenciascargadas.Include(x => x.IdDeptoAsignoNavigation)
                    .Include(x => x.IdEvidenciaNavigation)
                    .ThenInclude(x => x.IdProcesoNavigation)
                    .Include(x => x.Evidenciahistorials)
                    .Where(x => x.Usuario == usuario && x.Periodo == periodo);

            return evidenciascargadas;
        }

        public Evidenciascargada GetByUsuarioIdEvidencia(int usuario, int iddocumento)
        {
            // The iddocumento parameter is matched against the record's own Id, not IdEvidencia,
            // and the owner must also match, so another user's record yields null.
            var evidenciascargadas =
                Context.Evidenciascargadas.Include(x => x.DepartamentoNavigation)
                .Include(x => x.IdEvidenciaNavigation)
                    .ThenInclude(x => x.IdProcesoNavigation)
                    .FirstOrDefault(x => x.Usuario == usuario && x.Id == iddocumento);

            return evidenciascargadas;
        }

        public Evidenciascargada GetByUsuarioByLlave(string llave)
        {
            // Comentarios is included twice so that each comment brings both its author user and
            // its department through the two ThenInclude paths.
            var evidenciascargadas =
                Context.Evidenciascargadas.Include(x => x.IdEvidenciaNavigation).ThenInclude(x => x.IdProcesoNavigation).Include(x => x.Evidenciahistorials).Include(x => x.Comentarios).ThenInclude(x => x.IdUsuarioNavigation).Include(x => x.Comentarios).ThenInclude(x=>x.IdDepartamentoNavigation).Include(x => x.DepartamentoNavigation).Include(x => x.UsuarioNavigation).FirstOrDefault(x =>  x.Llave == llave);

            return evidenciascargadas;
        }

        public string GetAutorizado(int idEvidencia, int periodo, int departamento)
        {
            // A row counts if the department either assigned it or owns it; q selects only the
            // states and each Count runs its own query, so 5 matching rows with 3 authorized give
            // "3 de 5", and no rows give "0 de 0".
            var q = Context.Evidenciascargadas.Where(x => x.IdEvidencia == idEvidencia && x.Periodo == periodo && (x.IdDeptoAsigno == departamento || x.Departamento == departamento)).Select(x => x.Estado);            

            return string.Format("{0} de {1}", q.Count(x => x == Estados.Autorizado), q.Count());
        }
        public int GetPorRevisar(int idEvidencia, int periodo, int departamento)
        {
            // Unlike GetAutorizado, only the assigning department is matched here, not the owning
            // one.
            var q = Context.Evidenciascargadas.Where(x => x.IdEvidencia == idEvidencia && x.Periodo == periodo && x.IdDeptoAsigno == departamento && x.Estado == Estados.PorRevisar);

            return q.Count();
        }
        public IEnumerable<Evidenciascargada> GetEvidenciasByDeptoPeriodo(int idevidencia, int departamento, int iddeptoactual, int periodo)
        {
            // Matches rows assigned by either given department or owned by the first one, sorted
            // by the user's Clave and then by scheduled date.
            var q =
                Context.Evidenciascargadas.Include(x => x.UsuarioNavigation).Include(x => x.DepartamentoNavigation).Include(x=>x.IdDeptoAsignoNavigation).Where(x => x.IdEvidencia == idevidencia && (x.IdDeptoAsigno == departamento || x.IdDeptoAsigno == iddeptoactual || x.Departamento == departamento) && x.Periodo == periodo).OrderBy(x=>x.UsuarioNavigation.Clave).ThenBy(x=>x.FechaProgramada);

            return q;
        }

        public IEnumerable<Evidenciascargada> GetEvidenciasByPeriodo(int idevidencia, int periodo)
        {
            var q =
                Context.Evidenciascargadas.Include(x => x.UsuarioNavigation).Include(x => x.DepartamentoNavigation).Include(x => x.IdDeptoAsignoNavigation).Where(x => x.IdEvidencia == idevidencia && x.Periodo == periodo).OrderBy(x => x.UsuarioNavigation.Clave).ThenBy(x => x.FechaProgramada);

            return q;
        }

        public string GetDescripcionEvidencia(int id)
        {
            // Returns null when no evidence has this id.
            var q = Context.Evidencias.Where(x => x.Id == id).Select(x => x.Descripcion).FirstOrDefault();

            return q;
        }

        public IEnumerable<Evidenciascargada> GetUsuariosEvidenciaPeriodo(int usuario, int idevidencia, int periodo)
        {
            var q = Context.Evidenciascargadas.Include(x => x.DepartamentoNavigation).Where(x => x.Usuario == usuario && x.IdEvidencia == idevidencia && x.Periodo == periodo).OrderBy(x=>x.Descripcion);

            return q;
        }

        public IEnumerable<Evidenciascargada> GetEvidenciasNoAutorizadas(int periodo)
        {
            // Rows with no user are left out, as are rows in any other period or state.
            var q = Context.Evidenciascargadas.Include(x => x.UsuarioNavigation).Include(x => x.IdEvidenciaNavigation).Where(x => x.Periodo == periodo && x.Estado == Estados.NoAutorizado && x.Usuario != null);

            return q;
        }

        public IEnumerable<Evidenciascargada> GetEvidenciasVencidas(int periodo)
        {
            // The filter uses only period, the PorCargar state and a non-null user; no date is
            // compared in this query.
            var q = Context.Evidenciascargadas.Include(x => x.UsuarioNavigation).Include(x => x.IdEvidenciaNavigation).Where(x => x.Periodo == periodo && x.Estado == Estados.PorCargar && x.Usuario != null);

            return q;
        }

        public bool Validar(MainDeptoAsignarEvidenciaViewModel vm, out List<string> errores)
        {
            errores = new List<string>();

            if (!Context.Departamentos.Any(x => x.Id == vm.Departamento && x.Eliminado == false))
            {
                errores.Add("No existe el departamento o ha sido eliminado.");
            }

            var periodo = Context.Periodos.FirstOrDefault(x => x.Id == vm.Periodo && x.Eliminado == false);
            if (periodo == null)
            {
                errores.Add("No existe el periodo o ha sido eliminado.");
            }

            if (!Context.Evidencias.Any(x => x.Id == vm.Evidencia && x.Eliminado == false))
            {
                errores.Add("No existe la evidencia o ha sido eliminada.");
            }

            // Each entry is either "DEPTO" plus a department id or a bare user id; "DEPTO12"
            // becomes department 12. A non-number after the prefix makes Convert.ToUInt32 throw,
            // and a string that fits neither form is skipped without an error.
            foreach (var u in vm.Usuarios)
            {
                if (u.StartsWith("DEPTO"))
                {
                    var did = Convert.ToUInt32(u.Replace("DEPTO", ""));
                    if (
                     !Context.Departamentos.Any(
                         x => x.Id == did && x.Eliminado == false))
                    {
                        errores.Add("No existe el departamento seleccionado o ha sido eliminado.");
                    }
                } else if (uint.TryParse(u, out var uid))
                {
                    if (
                      !Context.Usuarios.Any(
                          x => x.Id == uid && x.Eliminado == false))
                    {
                        errores.Add("No existe el usuario seleccionado o ha sido eliminado.");
                    }
                }
            }

            // Rows with neither description nor date are dropped from the caller's own list, so
            // later steps and the caller see only the remaining rows.
            vm.Evidencias.RemoveAll(x => string.IsNullOrWhiteSpace(x.Descripcion) && x.Fecha == null);

            // The loop stops at the first half-filled row, so at most one of these two messages is
            // added.
            foreach (var evidencia in vm.Evidencias)
            {
                if (string.IsNullOrWhiteSpace(evidencia.Descripcion) && evidencia.Fecha != null)
                {
                    errores.Add("Especifique la descripción de la evidencia que se va a asignar.");
                    break;
                }

                if (!string.IsNullOrWhiteSpace(evidencia.Descripcion) && evidencia.Fecha == null)
                {
                    errores.Add("Especifique la fecha de entrega de la evidencia que se va a asignar.");
                    break;
                }
            }

            // Dates are checked only when the period exists. A row with a null Fecha makes both
            // lifted comparisons false, so it is not reported and Fecha.Value is only read when a
            // value is present.
            if (periodo != null)
            {
                foreach (var i in vm.Evidencias)
                {
                    if (i.Fecha < periodo.Inicio || i.Fecha > periodo.Final)
                    {
                        errores.Add($"La fecha {i.Fecha.Value.ToShortDateString()} está fuera del periodo actual");
                    }
                }
            }

            return errores.Count == 0;
        }

        public void Insert(Evidenciahistorial h)
        {
            // The history entry is committed immediately, apart from any other pending change
            // being saved in the same call.
            Context.Add(h);
            Context.SaveChanges();
        }

        public bool Validar(Evidenciascargada vm, out List<string> errores)
        {
            // Checks a single record rather than an assignment form, with the same rule that an
            // empty error list means valid.
            errores = new List<string>();

            if (string.IsNullOrWhiteSpace(vm.Descripcion))
            {
                errores.Add("Debe especificar la descripción de la evidencia solicitada.");
            }

            var periodo = Context.Periodos.FirstOrDefault(x => x.Id == vm.Periodo && x.Eliminado == false);
            if (periodo == null)
            {
                errores.Add("No existe el periodo o ha sido eliminado.");
            }
            else if (vm.FechaProgramada < periodo.Inicio || vm.FechaProgramada > periodo.Final)
            {
                errores.Add($"La fecha {vm.FechaProgramada.ToShortDateString()} está fuera del periodo de la evidencia.");
            }

            return errores.Count == 0;
        }

        /// <summary>
        /// Elimina una referencia de evidencia cargada.
        /// </summary>
        /// <param name="entidad">Entidad a eliminar.</param>
        /// <param name="archivo">Directorio del archivo a eliminar.</param>
        public void DeleteEvidencia(Evidenciascargada entidad, string archivo)
        {
            // Only history and comment rows already loaded on the entity are removed, so it should
            // come from a query that includes them, such as GetEvidenciaById or
            // GetByUsuarioByLlave. Dependents and the record go out in one SaveChanges, and the
            // file is deleted only after that save returns, so a failed save leaves the file in
            // place.
            foreach (var item in entidad.Evidenciahistorials)
            {
                Context.Remove(item);
            }

            foreach (var item in entidad.Comentarios)
            {
                Context.Remove(item);
            }

            Context.Evidenciascargadas.Remove(entidad);
            Context.SaveChanges();

            if (!string.IsNullOrWhiteSpace(archivo) && System.IO.File.Exists(archivo))
                System.IO.File.Delete(archivo);
        }

        public void Comentar(int id, string comentario, int? usuario, int? departamento)
        {
            // Fecha uses the server's local time, and either usuario or departamento may be null
            // to record who wrote the comment.
            var c = new Comentario
            {
                Comentario1 = comentario,
                Fecha = DateTime.Now,
                IdUsuario = usuario,
                IdDepartamento = departamento,
                IdEvidenciaCargada = id
            };
            Context.Add(c);
            Context.SaveChanges();
        }
    }
}
