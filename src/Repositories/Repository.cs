/*
 * Generic data access over one entity type through a shared database context. Reads come straight
 * from the context, while insert, update and delete each save at once. Subclasses add queries, may
 * override the write methods, and override Validate, which by default accepts every entity.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

using SGI2.Models;

namespace SGI2.Repositories
{
    public abstract class Repository<T>
    where T : class
    {
        public sgidb3Context Context { get; set; }

        /// <summary>
        /// The parameterless constructor builds its own context, while the other shares the one the
        /// caller passes in.
        /// </summary>
        public Repository()
        {
            Context = new sgidb3Context();
        }

        public Repository(sgidb3Context context)
        {
            Context = context;
        }

        public virtual IEnumerable<T> GetAll()
        {
            // Returns the set itself, so each enumeration queries the database again, and any LINQ
            // applied to the IEnumerable result runs in memory.
            return Context.Set<T>();
        }

        public virtual T GetById(int id)
        {
            return Context.Find<T>(id);
        }

        public virtual void Insert(T entidad)
        {
            Context.Add(entidad);
            Save();
        }

        public virtual void Update(T entidad)
        {
            Context.Update(entidad);
            Save();
        }

        public virtual void Delete(T entidad)
        {
            Context.Remove(entidad);
            Save();
        }

        public virtual void Save()
        {
            Context.SaveChanges();
        }

        /// <summary>
        /// Base rule: no checks, an empty error list and true; callers should use a subclass
        /// override to get real validation.
        /// </summary>
        public virtual bool Validate(T entidad, out List<string> errores)
        {
            errores = new List<string>();
            return true;
        }
    }
}
