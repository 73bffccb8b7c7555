/*
 * Queries the department tree, where each department may point to a superior through IdSuperior,
 * and validates departments before saving. GetDepartamentos(int) walks down to descendants and
 * GetSuperioresByDepartamento walks up to ancestors, both by recursion with one query per
 * department.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using SGI2.Models;

namespace SGI2.Repositories
{
    public class DepartamentosRepository : Repository<Departamento>
    {
        public DepartamentosRepository(sgidb3Context context) : base(context)
        {
        }

        /// <summary>
        /// Returns an unexecuted query of non-deleted departments ordered by name, which runs again
        /// each time it is enumerated.
        /// </summary>
        public IEnumerable<Departamento> GetDepartamentos()
        {
            return Context.Departamentos.Where(x => x.Eliminado == false).OrderBy(x => x.Nombre);
        }

        public IEnumerable<Departamento> GetDepartamentosConSuperiores()
        {
            return Context.Departamentos.Include(x=>x.IdSuperiorNavigation).Where(x => x.Eliminado == false).OrderBy(x => x.Nombre);
        }

        /// <summary>
        /// Walks the tree depth-first, each parent before its subtree. If 1 has children 2 and 3,
        /// and 2 has child 4, the result is 1, 2, 4, 3. A deleted department is not found by its
        /// own lookup, so it and its whole subtree are left out.
        /// </summary>
        public List<Departamento> GetDepartamentos(int id)
        {
            List<Departamento> deps = new List<Departamento>();

            var dependencia = Context.Departamentos.Include(x=> x.InverseIdSuperiorNavigation).FirstOrDefault(x => x.Id == id && x.Eliminado == false);

            if (dependencia != null)
            {
                deps.Add(dependencia);
                if (dependencia.InverseIdSuperiorNavigation.Count > 0)
                {
                    foreach (var dep in dependencia.InverseIdSuperiorNavigation)
                    {
                        var depss = GetDepartamentos(dep.Id);
                        deps.AddRange(depss);

                    }
                }
            }
            return deps;
        }

        /// <summary>
        /// Returns ancestor ids nearest first, without the department itself and without filtering
        /// out deleted ones. For 4 under 2 under 1, id 4 gives 2, 1.
        /// </summary>
        public List<int> GetSuperioresByDepartamento(int id)
        {
            List<int> sup = new List<int>();
            var dep = Context.Departamentos.FirstOrDefault(x => x.Id == id);
            if (dep != null)
            {
                if (dep.IdSuperior.HasValue)
                {
                    sup.Add(dep.IdSuperior.Value);
                    sup.AddRange(GetSuperioresByDepartamento(dep.IdSuperior.Value));
                }

            }

            return sup;
        }

        public IEnumerable<Departamento> GetDepartamentoByUsuario(int idusuario)
        {
            return Context.Usuarios.Where(x => x.Id == idusuario).Select(x => x.IdDepartamentoNavigation);
        }

        public override bool Validate(Departamento entidad, out List<string> errores)
        {
            errores = new List<string> { };

            if (string.IsNullOrWhiteSpace(entidad.Clave))
            {
                errores.Add("No se ha especificado la clave del departamento.");
            }
            else
            {
                // The key is uppercased on the entity itself before the duplicate check, so the
                // stored key and the comparison both use uppercase.
                entidad.Clave = entidad.Clave.ToUpper();
            }

            if (string.IsNullOrWhiteSpace(entidad.Nombre))
            {
                errores.Add("No se ha especificado el nombre del departamento.");
            }

            //Validar que no exista departamento con el mismo nombre o la misma clave


            if (Context.Departamentos.Any(x => x.Clave == entidad.Clave && x.Eliminado == false && entidad.Id != x.Id))
            {
                errores.Add("Ya existe un departamento con la misma clave.");
            }



            // Both duplicate checks skip deleted departments and the entity's own Id, so editing a
            // department does not clash with itself.
            if (Context.Departamentos.Any(x => x.Nombre == entidad.Nombre && x.Eliminado == false && entidad.Id != x.Id))
            {
                errores.Add("Ya existe un departamento con el mismo nombre.");
            }

            if (entidad.IdSuperior.HasValue)
            {

                // FirstOrDefault on the Eliminado flag yields false when no department has that
                // id, so a superior id that does not exist passes this check.
                if (Context.Departamentos.Where(x => x.Id == entidad.IdSuperior).Select(x => x.Eliminado).FirstOrDefault())
                {
                    errores.Add("El departamento superior especificado se encuentra eliminado.");
                }
            }

            return errores.Count == 0;
        }
    }
}
