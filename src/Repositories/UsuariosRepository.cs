/*
 * Reads active users, optionally by department and ordered by name, and checks a user before it is
 * stored. Validation normalises the name and key to upper case and then checks both are unique
 * among users that are not deleted.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using SGI2.Models;

namespace SGI2.Repositories
{
    public class UsuariosRepository : Repository<Usuario>
    {
        public UsuariosRepository(sgidb3Context context) : base(context) { }
        public IEnumerable<Usuario> GetUsuarios() => Context.Usuarios.Include(x => x.IdDepartamentoNavigation)
            .Where(x => x.Eliminado == false)
            .OrderBy(x => x.Nombre);

        public IEnumerable<Usuario> GetUsuarioByIdUsuario(int id) => Context.Usuarios.Where(x => x.Id == id);

        public IEnumerable<Usuario> GetByDepartamento(int id) => Context.Usuarios.Include(x => x.IdDepartamentoNavigation).Where(x => x.IdDepartamento == id && x.Eliminado == false)
            .OrderBy(x => x.Nombre);

        /// <summary>
        /// Changes the entity as a side effect: the name and key come back upper-cased even when
        /// other errors make it fail.
        /// </summary>
        public override bool Validate(Usuario entidad, out List<string> errores)
        {
            errores = new List<string>();
            if (string.IsNullOrWhiteSpace(entidad.Nombre))
                errores.Add("Escriba el nombre del usuario.");
            else
                entidad.Nombre = entidad.Nombre.ToUpper();
            if (string.IsNullOrWhiteSpace(entidad.Clave))
                errores.Add("Escriba la clave del usuario.");
            else
                entidad.Clave = entidad.Clave.ToUpper();
            // Comparing after upper-casing makes "abc" and "ABC" count as the same key; skipping
            // the row's own Id lets an update keep its existing key.
            bool usedClaveExists = Context.Usuarios.Any(x => x.Clave == entidad.Clave && x.Eliminado == false && x.Id != entidad.Id);
            if (!string.IsNullOrWhiteSpace(entidad.Clave) && usedClaveExists)
                errores.Add("Ya existe un usuario con la clave indicada.");
            bool nameExists = Context.Usuarios.Any(x => x.Nombre == entidad.Nombre && x.Eliminado == false && x.Id != entidad.Id);
            if (!string.IsNullOrWhiteSpace(entidad.Nombre) && nameExists)
                errores.Add("Ya existe un usuario con el nombre indicado.");
            // True only when no message was added, e.g. a blank name plus a duplicate key yields
            // two errors and false.
            return errores.Count == 0;
        }
    }
}
