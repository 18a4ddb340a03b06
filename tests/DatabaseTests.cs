/*
 * Integration tests that run the Entity Framework context BookLibraryEntities against a SQLite
 * file built in a fresh temporary folder for each test. The constructor loads an empty library's
 * schema from a script copied next to the tests, so the context finds an old library and has to
 * migrate it when first opened. Dispose releases pooled connections and then deletes the folder.
 * Between context sessions, raw SQLite commands seed rows and read back the schema and migration
 * history. This checks both what the migrations do and that the entities map onto the tables they
 * produce.
 */
using System;
using System.Data.Entity;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using SoltaRia.AEM.Domain;
using Xunit;

namespace AEM.Tests
{
    /// <summary>
    /// The trait lets a test runner select or exclude these tests as a group.
    /// </summary>
    [Trait("Category", "Database")]
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// A new GUID-named folder for each instance keeps each test's database apart, since xUnit
        /// creates a new instance for every test.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string connection;

        public DatabaseTests()
        {
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "library.sdf");
            // The context gets this string, which carries a size limit. Raw SQLite connections
            // below use either the Data Source part alone or this full string.
            connection = "Data Source=" + file + ";Max Database Size=2000";
            // A library as a program starts one: the empty library's schema, before AEM5.
            var schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "emptylibrary2.sql"));
            using (var db = new SQLiteConnection("Data Source=" + file))
            {
                db.Open();
                // The script is split on semicolons and blank pieces are dropped, so no statement
                // in it may contain a semicolon inside a literal.
                foreach (var statement in schema.Split(';').Where(s => s.Trim().Length > 0))
                    Execute(db, statement);
            }
        }

        public void Dispose()
        {
            // Pooled connections keep the file open, so they are cleared first to let the folder
            // be deleted.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        static object Execute(SQLiteConnection db, string sql, params object[] values)
        {
            using (var command = new SQLiteCommand(sql, db))
            {
                // Values are bound in order as @p0, @p1 and so on, so the SQL text refers to them
                // by position.
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                // ExecuteScalar returns the first column of the first row, or null when the
                // statement returns no rows. COUNT queries come back as long.
                return command.ExecuteScalar();
            }
        }

        static bool HasColumn(SQLiteConnection db, string table, string column)
        {
            return (long)Execute(db, "SELECT COUNT(*) FROM pragma_table_info(@p0) WHERE name = @p1", table, column) > 0;
        }

        [Fact]
        public void OpeningAnOldLibraryUpgradesItOnce()
        {
            var driveId = Guid.NewGuid();
            var bookId = Guid.NewGuid();
            using (var db = new SQLiteConnection(connection))
            {
                db.Open();
                // Seeds an old-format library: a drive, and a book whose single file is held in
                // the Book table's Location, Size, MD5 and DriveIdLocation columns.
                Execute(db, "INSERT INTO [Drive] ([DriveId], [Letter]) VALUES (@p0, @p1)", driveId, "/media/books/");
                Execute(db, "INSERT INTO [Book] ([BookId], [Title], [Pages], [Location], [Size], [MD5], [DriveIdLocation]) VALUES (@p0, @p1, 0, @p2, @p3, @p4, @p5)",
                    bookId, "Old", "shelf/old.pdf", 1234L, "0123456789abcdef0123456789abcdef", driveId);
            }

            // Opening the context applies the pending migration. Afterwards the book's file must
            // be a BookFile row that uses the book's id both as its own key and as its book key.
            // Its location must be built from the drive letter followed by the relative path.
            using (var context = new BookLibraryEntities(connection))
            {
                var file = context.BookFiles.Include(f => f.Drive).Single();
                Assert.Equal(bookId, file.BookId);
                Assert.Equal(bookId, file.BookFileId);
                Assert.Equal("shelf/old.pdf", file.Path);
                Assert.Equal(1234L, file.Size);
                Assert.Equal("0123456789abcdef0123456789abcdef", file.MD5);
                Assert.Equal("/media/books/shelf/old.pdf", file.BookLocation);
                Assert.Equal("Old", context.Books.Single().Title);
            }
            using (var db = new SQLiteConnection(connection))
            {
                db.Open();
                // After the upgrade the history holds both migrations in order. The new catalogue
                // columns exist, and the old file columns and the other dropped columns are gone
                // from Book.
                Assert.Equal(new object[] { "201404011229170_Initial", "201404011232182_AEM5" },
                    new SQLiteCommand("SELECT MigrationId FROM __MigrationHistory ORDER BY MigrationId", db).ExecuteReader().Cast<System.Data.IDataRecord>().Select(r => r[0]).ToArray());
                foreach (var column in new[] { "LCCN", "LcCall", "Dewey" })
                    Assert.True(HasColumn(db, "Book", column));
                foreach (var column in new[] { "Location", "MD5", "Size", "DriveIdLocation", "Foreground", "Background", "Version" })
                    Assert.False(HasColumn(db, "Book", column));
            }

            // Opening the library a second time must apply nothing again, so the history still has
            // two rows.
            using (var context = new BookLibraryEntities(connection))
                Assert.Equal(1, context.BookFiles.Count());
            using (var db = new SQLiteConnection(connection))
            {
                db.Open();
                Assert.Equal(2L, Execute(db, "SELECT COUNT(*) FROM __MigrationHistory"));
            }

            // Rolling back below AEM5 puts each book's file back into the old columns.
            new System.Data.Entity.Migrations.DbMigrator(new System.Data.Entity.Migrations.DbMigrationsConfiguration<BookLibraryEntities>
            {
                MigrationsAssembly = typeof(BookLibraryEntities).Assembly,
                MigrationsNamespace = "SoltaRia.AEM.Domain.Migrations",
                ContextKey = "SoltaRia.AEM.Domain.Migrations.Configuration",
                TargetDatabase = new System.Data.Entity.Infrastructure.DbConnectionInfo(connection, "System.Data.SqlServerCe.4.0")
            }).Update("Initial");
            // Migrating down to Initial must copy the file back into the old Book columns, restore
            // the dropped columns, remove LCCN and drop the BookFile table.
            using (var db = new SQLiteConnection(connection))
            {
                db.Open();
                Assert.Equal(1L, Execute(db, "SELECT COUNT(*) FROM [Book] WHERE [Location] = @p0 AND [Size] = @p1 AND [MD5] = @p2 AND [DriveIdLocation] = @p3",
                    "shelf/old.pdf", 1234L, "0123456789abcdef0123456789abcdef", driveId));
                foreach (var column in new[] { "Foreground", "Background", "Version" })
                    Assert.True(HasColumn(db, "Book", column));
                Assert.False(HasColumn(db, "Book", "LCCN"));
                Assert.Equal(0L, Execute(db, "SELECT COUNT(*) FROM sqlite_master WHERE name = 'BookFile'"));
            }
            // A new context upgrades the rolled-back file again, and the file comes back with its
            // path.
            using (var context = new BookLibraryEntities(connection))
                Assert.Equal("shelf/old.pdf", context.BookFiles.Single().Path);
        }

        [Fact]
        public void BooksAreStoredLoadedAndDeletedWithTheirParts()
        {
            var bookId = Guid.NewGuid();
            // The file sits under the test folder. The drive's letter is that folder with a
            // trailing slash, so SetPath can store the path relative to it.
            var path = Path.Combine(folder, "shelf", "a.pdf");
            using (var context = new BookLibraryEntities(connection))
            {
                var drive = new Drive { Letter = folder + "/", Name = "Books" };
                // Only ISBN10 is set here; the reload below checks that the derived ISBN13 was
                // saved as well.
                var book = new Book { BookId = bookId, Title = "Saved", ISBN10 = "0306406152", TOC = "toc", Description = "about", Thumb = new byte[] { 1, 2 } };
                book.Authors.Add(new Author { Name = "Doe, John" });
                book.Genres.Add(new Genre { Name = "Programming" });
                book.Tags.Add(new Tag { Name = "sql" });
                book.Publisher = new Publisher { Name = "Pub" };
                book.Series = new Series { Name = "Ser" };
                var file = new BookFile { Drive = drive, Size = 7 };
                file.SetPath(path);
                book.BookFiles.Add(file);
                context.Books.Add(book);
                // HasChanges is true for added entities and false once SaveChanges has run.
                Assert.True(context.HasChanges);
                context.SaveChanges();
                Assert.False(context.HasChanges);
            }

            using (var context = new BookLibraryEntities(connection))
            {
                // A new context reads everything from the file, so each assertion checks a mapped
                // column or relation rather than objects still held in memory.
                var book = context.Books.Single(b => b.BookId == bookId);
                Assert.Equal("John Doe", book.AuthorsLine);
                Assert.Equal("Programming", book.GenresLine);
                Assert.Equal("sql", book.TagsLine);
                Assert.Equal("Pub", book.Publisher.Name);
                Assert.Equal("Ser", book.Series.Name);
                Assert.Equal("9780306406157", book.ISBN13);
                Assert.Equal("toc", book.TOC);
                Assert.Equal("about", book.Description);
                Assert.Equal(new byte[] { 1, 2 }, book.Thumb);
                // BookLocation is rebuilt from the saved drive letter and relative path, and it
                // equals the absolute path that was given to SetPath.
                Assert.Equal(path, book.BookFiles.Single().BookLocation);
                Assert.Equal(7, book.FilesSize);
                // Editing a loaded entity also counts as a change.
                book.Title = "Changed";
                Assert.True(context.HasChanges);

                // Removing the book deletes its BookFull and BookFile rows along with it, while
                // the author and the drive stay in the library.
                context.Books.Remove(book);
                context.SaveChanges();
                Assert.Empty(context.BookFullSet);
                Assert.Empty(context.BookFiles);
                Assert.Single(context.Authors);
                Assert.Single(context.Drives);
            }

            using (var context = new BookLibraryEntities(connection))
            {
                // An empty title fails the Required check in SaveChanges, and the error carries
                // the resource message rather than a default one.
                context.Books.Add(new Book { Title = string.Empty });
                var error = Assert.Throws<System.Data.Entity.Validation.DbEntityValidationException>(() => context.SaveChanges());
                Assert.Equal(SoltaRia.AEM.Resources.Strings.TitleMandatory, error.EntityValidationErrors.Single().ValidationErrors.Single().ErrorMessage);
            }
        }
    }
}
