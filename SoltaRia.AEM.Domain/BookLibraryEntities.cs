/*
 * Entity Framework 6 context for the library database on SQL Server Compact 4.0, exposing one
 * DbSet per entity. The constructor that takes a connection string first checks the schema against
 * the model. If they differ, it runs the code-first migrations from Configuration before
 * initializing. If that check throws NotSupportedException, it first tries to copy the database
 * file to a ".backup.sdf" beside it. OnModelCreating sets the keys, splits the Book table between
 * Book and BookFull, names the join tables for the many-to-many links, and makes a BookFile
 * require both a Book and a Drive.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Data;

using SoltaRia.AEM.Domain.Migrations;

using System.IO;
using SoltaRia.AEM.Resources;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Migrations;

namespace SoltaRia.AEM.Domain
{
    public class BookLibraryEntities : DbContext
    {
        /// <summary>
        /// Uses a fixed SQL Compact connection string with Max Database Size 2000 (megabytes), and
        /// skips the compatibility check and migrations done by the other constructor.
        /// </summary>
        public BookLibraryEntities()
            : base(@"Data Source=e:\Programming\RealProjects\Alfa Ebooks Manager 5\SoltaRia.AEM.Domain\emptylibrary2.sdf;Max Database Size=2000")
        {
        }
        public BookLibraryEntities(string connection)
            : base(connection)
        {
            // Stays false when the check throws, so the migration below also runs in that case.
            bool check = false;
            try
            {
                // Passing true makes the call throw, rather than return, when the database holds
                // no model metadata; the catch below handles that.
                check = this.Database.CompatibleWithModel(true);
            }
            catch (NotSupportedException)
            {
                try
                {
                    // Copies, for example, "library.sdf" to "library.backup.sdf", overwriting any
                    // earlier backup. Copy failures are swallowed, so migration still proceeds.
                    var newpath = Path.ChangeExtension(this.Database.Connection.DataSource, ".backup.sdf");
                    File.Copy(this.Database.Connection.DataSource, newpath, true);
                }
                catch (Exception)
                {
                }
            }
            if (!check)
            {
                // Points the migrations configuration at this same connection with the SQL Compact
                // 4.0 provider. Update then applies every pending migration.
                Configuration config = new Configuration();
                config.TargetDatabase =
                new System.Data.Entity.Infrastructure.DbConnectionInfo(
                    connection, "System.Data.SqlServerCe.4.0"
                );
                var migrator = new DbMigrator(config);
                migrator.Update();
            }
            // force true runs the initializer even if it already ran for this context type in the
            // AppDomain.
            this.Database.Initialize(true);
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<BookFull>().HasKey(g => g.BookId);

            // Book is the principal of a required one-to-one with BookFull, and deleting a Book
            // cascades to its BookFull. Together with both ToTable("Book") calls, this stores the
            // two types in one table.
            modelBuilder.Entity<Book>()
                    .HasKey(g => g.BookId)
                    .HasRequired<BookFull>(a=>a.BookFull)
                    .WithRequiredPrincipal(t => t.Book).WillCascadeOnDelete(true);

            modelBuilder.Entity<Book>().ToTable("Book");
            
              modelBuilder.Entity<BookFull>().ToTable("Book");
        
              // Join table AuthorBook with columns BookId and AuthorId; genres and tags below
              // follow the same pattern.
              modelBuilder.Entity<Book>()
                .HasMany(s => s.Authors)
                .WithMany(a => a.Books)
                .Map(m =>
                    {
                        m.MapLeftKey("BookId");
                        m.MapRightKey("AuthorId");
                        m.ToTable("AuthorBook");
                    });
              modelBuilder.Entity<Book>()
                .HasMany(s => s.Genres)
                .WithMany(a => a.Books)
                .Map(m =>
                {
                    m.MapLeftKey("BookId");
                    m.MapRightKey("GenreId");
                    m.ToTable("GenreBook");
                });
              modelBuilder.Entity<Book>()
                .HasMany(s => s.Tags)
                .WithMany(a => a.Books)
                .Map(m =>
                {
                    m.MapLeftKey("BookId");
                    m.MapRightKey("TagId");
                    m.ToTable("TagBook");
                });

            // A BookFile cannot exist without its Book, nor, on the next line, without its Drive.
            modelBuilder.Entity<Book>().HasMany(b => b.BookFiles).WithRequired(f => f.Book);
            modelBuilder.Entity<BookFile>().HasRequired(b => b.Drive).WithMany(f => f.BookFiles);


            base.OnModelCreating(modelBuilder);

        }

        public bool HasChanges
        {
            get
            {
                // ObjectStateManager does not detect changes itself, so property edits since the
                // last detection would otherwise go uncounted.
                this.ChangeTracker.DetectChanges();
                // True when at least one tracked entity is added, deleted or modified; unchanged
                // and detached entries are not counted.
                return
                    ObjectContext.ObjectStateManager.GetObjectStateEntries(EntityState.Added
                                      | EntityState.Deleted
                                      | EntityState.Modified)
                                 .Any();
            }
        }

        /// <summary>
        /// The underlying ObjectContext, reached through IObjectContextAdapter.
        /// </summary>
        public ObjectContext ObjectContext
        {
            get { return ((IObjectContextAdapter)this).ObjectContext; }
        }




        public virtual System.Data.Entity.DbSet<Drive> Drives { get; set; }

        public virtual System.Data.Entity.DbSet<Book> Books { get; set; }

        public virtual System.Data.Entity.DbSet<BookFull> BookFullSet { get; set; }

        public virtual System.Data.Entity.DbSet<Genre> Genres { get; set; }

        public virtual System.Data.Entity.DbSet<Author> Authors { get; set; }

        public virtual System.Data.Entity.DbSet<Publisher> Publishers { get; set; }

        public virtual System.Data.Entity.DbSet<Tag> Tags { get; set; }

        public virtual System.Data.Entity.DbSet<Series> Series { get; set; }

        public virtual System.Data.Entity.DbSet<BookFile> BookFiles { get; set; }
    }
}
