/*
 * Runs a command-line version of the catalogue's jobs, chosen by the first argument. A search
 * loads the plug-in assembly, makes every concrete plug-in type, points its address fields at the
 * configured service and prints what it finds. The similar command runs the similar-books finder
 * on a background worker whose progress callbacks run inline. The library and add commands open or
 * create a SQL Server Compact library through Open, then read or extend it, and isbn prints the
 * ISBN helpers' results. The exit code is 2 for bad arguments, 1 when the library rejects a new
 * book, and 0 otherwise.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using AmazonHelper;
using SoltaRia.AEM.Domain;
using SoltaRia.Controls;

namespace Example
{
    /// <summary>
    /// Does the catalogue program's part: loads the plug-ins, opens libraries, checks ISBNs.
    /// </summary>
    public static class Program
    {
        private const string Usage = @"usage:
  search <query> [page] [advanced] [jumbo] [subjects] [tags] [authors]
  similar <query>
  library <file>
  add <file> <title> <isbn> <author> <path of the book's file>
  isbn <text>";

        /// <summary>
        /// Commands are matched with exact argument counts, except search, which takes any number
        /// of options; "similar a b" has one argument too many and prints the usage.
        /// </summary>
        public static int Main(string[] args)
        {
            var command = args.Length > 0 ? args[0] : string.Empty;
            if (command == "search" && args.Length >= 2)
                Search(args[1], args.Skip(2).ToArray());
            else if (command == "similar" && args.Length == 2)
                Similar(args[1]);
            else if (command == "library" && args.Length == 2)
                using (var library = Open(args[1]))
                    foreach (var book in library.Books.OrderBy(b => b.Title))
                        Print(book);
            else if (command == "add" && args.Length == 6)
                return Add(args[1], args[2], args[3], args[4], args[5]);
            else if (command == "isbn" && args.Length == 2)
                Isbn(args[1]);
            else
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            return 0;
        }

        /// <summary>
        /// Replaces the host of each of the part's addresses with the service of the settings.
        /// </summary>
        private static void PointAtService(object part, params string[] fields)
        {
            // Only the part of each address up to the first slash after the scheme is swapped for
            // this setting, so the default SOAP address keeps its /onca/soap path and query and
            // changes only its scheme and host. A missing setting gives null, and Regex.Replace
            // throws on a null replacement.
            var service = ConfigurationManager.AppSettings["AmazonService"];
            foreach (var name in fields)
            {
                // GetField finds public fields only, static or instance, so each name must be a
                // public string field of the part's type; a name the type lacks gives null, and
                // the next line throws.
                var field = part.GetType().GetField(name);
                field.SetValue(part, Regex.Replace((string)field.GetValue(part), "^https?://[^/]+", service));
            }
        }

        private static void Search(string query, string[] options)
        {
            var assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AmazonHelper.dll"));
            // Interfaces count as abstract, so IPluginBase itself is skipped; each remaining type
            // needs a public parameterless constructor for CreateInstance.
            foreach (var type in assembly.GetTypes().Where(t => typeof(IPluginBase).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var plugin = (IPluginBase)Activator.CreateInstance(type);
                PointAtService(plugin, "AMAZON_COM_WS", "BOOKDATA_JSON", "TAGS_HTML", "AUTHORS_HTML", "REQUEST_BOOK_URL");
                int page;
                // The first option is the page when it parses as an integer; "search tolkien 2
                // jumbo" gives page 2 with IsJumbo set, while "search tolkien jumbo" falls back to
                // page 1.
                plugin.ItemPage = options.Length > 0 && int.TryParse(options[0], out page) ? page : 1;
                plugin.IsAdvancedSearch = options.Contains("advanced");
                plugin.IsJumbo = options.Contains("jumbo");
                plugin.IsGetSubjects = options.Contains("subjects");
                plugin.IsGetTags = options.Contains("tags");
                plugin.IsSearchAuthors = options.Contains("authors");
                Console.WriteLine("{0} ({1}), page {2}", plugin.Name, plugin.Site, plugin.ItemPage);
                plugin.Searching(query);
                foreach (var book in plugin.Results)
                    Print(book);
                Console.WriteLine("{0} books, {1} pages", plugin.TotalBaseBookInfos, plugin.TotalPages);
            }
        }

        private static void Similar(string query)
        {
            var worker = new ExtendedBackgroundWorker();
            var similar = new AmazonSimilar(worker);
            PointAtService(similar, "AMAZON_COM_WS");
            // Lets the main thread wait until RunWorkerCompleted has run, since RunWorkerAsync
            // returns at once.
            var done = new ManualResetEventSlim();
            worker.DoWork += (s, e) => similar.Find(query);
            worker.ProgressChanged += (s, e) => Print((BaseBookInfo)e.UserState);
            worker.RunWorkerCompleted += (s, e) => done.Set();
            // The worker reports to the thread that started it, as it does in the program's window.
            SynchronizationContext.SetSynchronizationContext(new InOrderContext());
            // The worker captures the current synchronization context when it starts, so the
            // context must be set before this call.
            worker.RunWorkerAsync();
            // There is no deadlock here, because InOrderContext runs the progress and completion
            // callbacks on the worker's own thread, not on this blocked one.
            done.Wait();
        }

        private class InOrderContext : SynchronizationContext
        {
            /// <summary>
            /// Runs the callback at once on the posting thread, instead of queuing it on the thread
            /// pool as the base class does. The lock keeps two callbacks from printing at the same
            /// time, so each book's lines stay together.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                lock (this)
                    d(state);
            }
        }

        private static void Print(BaseBookInfo book)
        {
            Console.WriteLine("{0}", book.Title);
            Console.WriteLine("  authors: {0}", string.Join("; ", book.Authors.Select(a => a.Name + (a.Image != null ? " (photo " + a.Image.Length + " bytes)" : string.Empty))));
            Console.WriteLine("  ISBN-10 {0}, ISBN-13 {1}", book.ISBN10, book.ISBN13);
            Console.WriteLine("  {0}, {1}, {2}, {3} pages, edition {4}, {5}, {6}", book.Publisher, book.Binding, book.PublicationDate, book.NumberOfPages, book.Edition, book.Language, book.FormatedPrice);
            Console.WriteLine("  height {0}, width {1}, length {2}, weight {3}", book.Height, book.Width, book.Length, book.Weight);
            Console.WriteLine("  rating {0}; genres: {1}; tags: {2}", book.Rating, string.Join(", ", book.Genres), string.Join(", ", book.Tags));
            Console.WriteLine("  cover {0}; back {1}; thumbnail {2} bytes", book.LargeImage, book.BackImage, book.Thumb != null ? book.Thumb.Length : 0);
            Console.WriteLine("  {0}", book.DetailUrl);
            Console.WriteLine("  {0}", book.Description);
        }

        private static void Print(Book book)
        {
            Console.WriteLine("{0} (ISBN-10 {1}, ISBN-13 {2})", book.Title, book.ISBN10, book.ISBN13);
            Console.WriteLine("  authors: {0}; genres: {1}; tags: {2}", book.AuthorsLine, book.GenresLine, book.TagsLine);
            foreach (var file in book.BookFiles)
                Console.WriteLine("  file {0} ({1} bytes)", file.BookLocation, file.Size);
        }

        /// <summary>
        /// Opens a library, made from the empty library's schema when the file does not exist.
        /// </summary>
        private static BookLibraryEntities Open(string file)
        {
            file = Path.GetFullPath(file);
            if (!File.Exists(file))
            {
                var schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "emptylibrary2.sql"));
                using (var connection = DbProviderFactories.GetFactory("System.Data.SqlServerCe.4.0").CreateConnection())
                {
                    connection.ConnectionString = "Data Source=" + file;
                    connection.Open();
                    // Statements are split on ';' and run one per command, since SQL Server
                    // Compact runs no batches; blank pieces, such as the text after the last ';',
                    // are skipped.
                    foreach (var statement in schema.Split(';').Where(s => s.Trim().Length > 0))
                    {
                        using (var command = connection.CreateCommand())
                        {
                            command.CommandText = statement;
                            command.ExecuteNonQuery();
                        }
                    }
                }
                Console.WriteLine("Created {0}", file);
            }
            // Max Database Size is in megabytes and raises SQL Server Compact's default limit of
            // 256; the caller owns the returned context and disposes it.
            return new BookLibraryEntities("Data Source=" + file + ";Max Database Size=2000");
        }

        private static int Add(string file, string title, string isbn, string authorName, string path)
        {
            path = Path.GetFullPath(path);
            using (var library = Open(file))
            {
                // The book's folder, with a trailing separator, serves as the drive's letter;
                // C:\Books\x.pdf gives C:\Books\ and, if no drive has that letter yet, a new drive
                // named Books.
                var letter = Path.GetDirectoryName(path) + Path.DirectorySeparatorChar;
                var drive = library.Drives.FirstOrDefault(d => d.Letter == letter) ?? new Drive { Letter = letter, Name = Path.GetFileName(Path.GetDirectoryName(path)) };
                // An author already stored under this name is reused; otherwise the new one is
                // saved along with the book.
                var author = library.Authors.FirstOrDefault(a => a.Name == authorName) ?? new Author { Name = authorName };
                var book = new Book { Title = title, BookFull = new BookFull() };
                // Hyphens and spaces are removed first; a number that fails the ISBN-13 check is
                // stored as ISBN-10, whether or not it is a valid ISBN-10.
                var number = isbn.Replace("-", string.Empty).Replace(" ", string.Empty);
                if (ISBN.CheckISBN13(number))
                    book.ISBN13 = number;
                else
                    book.ISBN10 = number;
                book.Authors.Add(author);
                // The file need not exist; if it doesn't, its size is left null.
                var bookFile = new BookFile { Drive = drive, Size = File.Exists(path) ? new FileInfo(path).Length : (long?)null };
                bookFile.SetPath(path);
                book.BookFiles.Add(bookFile);
                library.Books.Add(book);
                try
                {
                    // Only validation errors are caught; other save failures propagate out of
                    // Main.
                    library.SaveChanges();
                }
                catch (DbEntityValidationException e)
                {
                    // The library's own messages, as the catalogue program shows them to its user.
                    foreach (var error in e.EntityValidationErrors.SelectMany(r => r.ValidationErrors))
                        Console.Error.WriteLine(error.ErrorMessage);
                    return 1;
                }
                Print(book);
            }
            return 0;
        }

        /// <summary>
        /// Passes the text as typed to each helper, without the hyphen and space stripping that Add
        /// does.
        /// </summary>
        private static void Isbn(string text)
        {
            Console.WriteLine("CheckISBN10: {0}", ISBN.CheckISBN10(text));
            Console.WriteLine("CheckISBN13: {0}", ISBN.CheckISBN13(text));
            Console.WriteLine("ConvertISBN10ToISBN13: {0}", ISBN.ConvertISBN10ToISBN13(text));
            Console.WriteLine("ConvertISBN13ToISBN10: {0}", ISBN.ConvertISBN13ToISBN10(text));
            Console.WriteLine("Found: {0}", string.Join(", ", ISBN.GetISBN13sFromText(text, false)));
        }
    }
}
