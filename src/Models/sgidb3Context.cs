/*
 * Entity Framework Core context for the program's tables: one DbSet per entity, with
 * OnModelCreating first putting every table name in lower case and then declaring column details
 * and foreign keys by hand. The lower-casing loop sees the entity types already found from the
 * DbSet properties, so each of these tables is affected; for example the Departamentos set maps to
 * a table named "departamentos". Relations set up with an empty WithMany() have no collection on
 * the principal side, so a Departamento, Usuario or Evidencia cannot reach its comments,
 * responsables or documents in that direction.
 */
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace SGI2.Models
{
    public class sgidb3Context : DbContext
    {
        public sgidb3Context()
        {
        }

        /// <summary>
        /// Takes its settings from the options passed in; the tests resolve the context from
        /// dependency injection and get it through this path.
        /// </summary>
        public sgidb3Context(DbContextOptions<sgidb3Context> options)
            : base(options)
        {
        }

        public virtual DbSet<Comentario> Comentarios { get; set; }
        public virtual DbSet<Configuracione> Configuraciones { get; set; }
        public virtual DbSet<Departamento> Departamentos { get; set; }
        public virtual DbSet<Evidencia> Evidencias { get; set; }
        public virtual DbSet<Evidenciahistorial> Evidenciahistorials { get; set; }
        public virtual DbSet<Evidenciascargada> Evidenciascargadas { get; set; }
        public virtual DbSet<Inhabile> Inhabiles { get; set; }
        public virtual DbSet<Periodo> Periodos { get; set; }
        public virtual DbSet<Procedimiento> Procedimientos { get; set; }
        public virtual DbSet<Procesooperativo> Procesooperativos { get; set; }
        public virtual DbSet<Procesosestrategico> Procesosestrategicos { get; set; }
        public virtual DbSet<Responsable> Responsables { get; set; }
        public virtual DbSet<Usuario> Usuarios { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Must run before the entity blocks below, and only touches types that are in the
            // model at this point.
            foreach (var entidad in modelBuilder.Model.GetEntityTypes())
            {
                entidad.SetTableName(entidad.GetTableName().ToLower());
            }

            modelBuilder.Entity<Comentario>(entity =>
            {
                // A C# member cannot share its enclosing class's name, so the property is
                // Comentario1 and is mapped back to the column Comentario here.
                entity.Property(e => e.Comentario1).HasColumnName("Comentario");
                entity.HasOne(d => d.IdDepartamentoNavigation).WithMany().HasForeignKey(d => d.IdDepartamento);
                entity.HasOne(d => d.IdEvidenciaCargadaNavigation).WithMany(p => p.Comentarios).HasForeignKey(d => d.IdEvidenciaCargada);
                entity.HasOne(d => d.IdUsuarioNavigation).WithMany(p => p.Comentarios).HasForeignKey(d => d.IdUsuario);
            });

            modelBuilder.Entity<Departamento>(entity =>
            {
                // Self-reference: IdSuperior points to the parent department, and
                // InverseIdSuperiorNavigation holds the departments directly below it.
                entity.HasOne(d => d.IdSuperiorNavigation).WithMany(p => p.InverseIdSuperiorNavigation).HasForeignKey(d => d.IdSuperior);
            });

            modelBuilder.Entity<Evidencia>(entity =>
            {
                // Stored as a date column, so any time of day on FechaModificacion is not kept.
                entity.Property(e => e.FechaModificacion).HasColumnType("date");
                entity.HasOne(d => d.IdProcesoNavigation).WithMany(p => p.Evidencia).HasForeignKey(d => d.IdProceso);
            });

            modelBuilder.Entity<Evidenciahistorial>(entity =>
            {
                entity.HasOne(d => d.IdEvidenciaNavigation).WithMany(p => p.Evidenciahistorials).HasForeignKey(d => d.IdEvidencia);
            });

            modelBuilder.Entity<Evidenciascargada>(entity =>
            {
                // The foreign-key properties Departamento, Periodo and Usuario have no Id prefix;
                // their entities are reached through the matching Navigation properties.
                entity.HasOne(d => d.DepartamentoNavigation).WithMany().HasForeignKey(d => d.Departamento);
                // The department that made the assignment; like Departamento, it has no collection
                // on the Departamento side.
                entity.HasOne(d => d.IdDeptoAsignoNavigation).WithMany().HasForeignKey(d => d.IdDeptoAsigno);
                entity.HasOne(d => d.IdEvidenciaNavigation).WithMany(p => p.Evidenciascargada).HasForeignKey(d => d.IdEvidencia);
                entity.HasOne(d => d.PeriodoNavigation).WithMany(p => p.Evidenciascargada).HasForeignKey(d => d.Periodo);
                entity.HasOne(d => d.UsuarioNavigation).WithMany(p => p.Evidenciascargada).HasForeignKey(d => d.Usuario);
            });

            modelBuilder.Entity<Inhabile>(entity =>
            {
                // Both ends of a non-working range are stored as dates; a one-day range has the
                // same FechaInicio and FechaTermino.
                entity.Property(e => e.FechaInicio).HasColumnType("date");
                entity.Property(e => e.FechaTermino).HasColumnType("date");
                entity.HasOne(d => d.IdPeriodoNavigation).WithMany(p => p.Inhabiles).HasForeignKey(d => d.IdPeriodo);
            });

            modelBuilder.Entity<Procedimiento>(entity =>
            {
                entity.HasOne(d => d.IdProcesoNavigation).WithMany(p => p.Procedimientos).HasForeignKey(d => d.IdProceso);
            });

            modelBuilder.Entity<Procesooperativo>(entity =>
            {
                entity.HasOne(d => d.IdProcesoEstrategicoNavigation).WithMany(p => p.Procesooperativos).HasForeignKey(d => d.IdProcesoEstrategico);
            });

            modelBuilder.Entity<Responsable>(entity =>
            {
                entity.HasOne(d => d.IdDepartamentoNavigation).WithMany().HasForeignKey(d => d.IdDepartamento);
                entity.HasOne(d => d.IdEvidenciaNavigation).WithMany(p => p.Responsables).HasForeignKey(d => d.IdEvidencia);
            });

            modelBuilder.Entity<Usuario>(entity =>
            {
                entity.HasOne(d => d.IdDepartamentoNavigation).WithMany().HasForeignKey(d => d.IdDepartamento);
            });
        }
    }
}
