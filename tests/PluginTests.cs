/*
 * Tests of the book-search plug-in and its helpers against Server, a local HTTP server that plays
 * the store's web service. ServiceFixture starts one server for the whole class on a free loopback
 * port. Each test builds the plug-in the way a program would, then rewrites every address field to
 * point at that server. The tests cover paged search results, optional extra details read from
 * store pages, failure cases that must leave empty results, similar-book search reported through a
 * background worker, and the Downloader's handling of text, bytes and cookies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using AmazonHelper;
using AmazonService;
using SoltaRia.AEM.Domain;
using SoltaRia.Controls;
using Xunit;

namespace AEM.Tests
{
    public class ServiceFixture : IDisposable
    {
        /// <summary>
        /// Shared by every test in PluginTests through IClassFixture, and disposed once after all
        /// of them.
        /// </summary>
        public readonly Server Server;

        public ServiceFixture()
        {
            // Under Mono the first SOAP call swaps in the web configuration system, after which the
            // tests' app.config is not read: a first context makes Entity Framework read its section
            // before that (the test classes run one at a time). Where SQLite's engine is missing
            // (.ci/run then leaves the database tests out) there is nothing to read it for.
            try
            {
                // Failures are swallowed because only the configuration read matters, and a
                // context that cannot be created is no reason to stop the plug-in tests.
                new BookLibraryEntities().Dispose();
            }
            catch (Exception)
            {
            }
            // The server checks request signatures with this key. The wrong-key test below shows
            // that a server with a different key refuses the plug-in's requests.
            Server = new Server(FreePort(), "YOUR_AWS_SECRET_KEY");
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port. The listener is stopped at once so a server
            // can bind the port; if nothing binds it, the port serves as an address where no
            // service answers.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    public class PluginTests : IClassFixture<ServiceFixture>
    {
        private readonly string service;
        /// <summary>
        /// The server answers image requests with this file's bytes, so downloaded thumbs and
        /// images are compared against it.
        /// </summary>
        private readonly byte[] placeholder = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "placeholder.png"));

        public PluginTests(ServiceFixture fixture)
        {
            service = fixture.Server.BaseUrl;
        }

        /// <summary>
        /// Points every address field of a plug-in part at the given host, as a program's settings do.
        /// </summary>
        static T PointAt<T>(T part, string host)
        {
            foreach (var field in part.GetType().GetFields().Where(f => f.FieldType == typeof(string)))
            {
                var value = (string)field.GetValue(part);
                if (value.StartsWith("http"))
                    field.SetValue(part, Regex.Replace(value, "^https?://[^/]+", host));
            }
            return part;
        }

        /// <summary>
        /// The plug-in as a program loads it: the IPluginBase classes of the plug-in's assembly.
        /// </summary>
        IPluginBase Plugin(string host = null)
        {
            // Single requires exactly one concrete IPluginBase type in the plug-in's assembly.
            var type = typeof(AmazonBase).Assembly.GetTypes().Single(t => typeof(IPluginBase).IsAssignableFrom(t) && !t.IsAbstract);
            var plugin = PointAt((IPluginBase)Activator.CreateInstance(type), host ?? service);
            // These tests default to basic search; the options test turns advanced search back on.
            plugin.IsAdvancedSearch = false;
            return plugin;
        }

        [Fact]
        public void SearchFillsResultsAndTotals()
        {
            var plugin = Plugin();
            Assert.Equal("Amazon.com", plugin.Name);
            Assert.Equal("amazon.com", plugin.Site);
            // The icon starts with the PNG file signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, plugin.Icon.Take(4));

            plugin.Searching("programming");
            // The server holds 11 matching books, shown 10 to a page, which gives 2 pages and 10
            // results on the first.
            Assert.Equal(11, plugin.TotalBaseBookInfos);
            Assert.Equal(2, plugin.TotalPages);
            Assert.Equal(10, plugin.Results.Count);
            var book = plugin.Results[0];
            Assert.Equal("Practical SQL Programming", book.Title);
            Assert.Equal(new[] { "John Doe", "Jane O'Roe" }, book.Authors.Select(a => a.Name));
            Assert.Equal("0306406152", book.ISBN10);
            Assert.Equal("9780306406157", book.ISBN13);
            Assert.Equal("Plenum Press", book.Publisher);
            Assert.Equal("2", book.Edition);
            Assert.Equal("412", book.NumberOfPages);
            Assert.Equal("Paperback", book.Binding);
            Assert.Equal("2001-05-01", book.PublicationDate);
            Assert.Equal("$39.95", book.FormatedPrice);
            Assert.Equal("A hands-on guide to SQL.", book.Description);
            Assert.Equal("English", book.Language);
            // Weight and the three sizes come through as the service's raw numbers, with no
            // conversion.
            Assert.Equal(new[] { "150", "925", "610", "120" }, new[] { book.Weight, book.Height, book.Length, book.Width });
            // The detail link keeps its query string percent-encoded after the path.
            Assert.Equal(service + "/dp/0306406152%3FSubscriptionId%3DYOUR_AWS_ACCESS_KEY_ID%26tag%3DYOUR_ASSOCIATE_TAG%26linkCode%3Dxm2", book.DetailUrl);
            Assert.Equal(placeholder, book.Thumb);
            Assert.Equal(service + "/images/0306406152-LargeImage.jpg", book.LargeImage);
            // Without the options, no rating or genres are fetched.
            Assert.Null(book.Rating);
            Assert.Empty(book.Genres);

            var pascal = plugin.Results[1];
            Assert.Equal("Ungar Publishing", pascal.Publisher);
            // An item without a language leaves Language null.
            Assert.Null(pascal.Language);

            // Setting ItemPage and searching again returns the second page, which holds only the
            // eleventh book.
            plugin.ItemPage = 2;
            plugin.Searching("programming");
            Assert.Equal("Programming Classics 8", plugin.Results.Single().Title);
        }

        [Theory]
        [InlineData("0-8044-2957-X", "Programming in Pascal")]
        [InlineData("978-1-55860-832-0", "Programming Pearls of Compilers")]
        public void IsbnQueriesLoseHyphens(string query, string title)
        {
            var plugin = Plugin();
            // Hyphens are removed from an ISBN query before it is sent, so both hyphenated forms
            // find their book.
            plugin.Searching(query);
            Assert.Equal(title, plugin.Results.Single().Title);
        }

        [Fact]
        public void OptionsAddStorePageDetails()
        {
            var plugin = Plugin();
            // Each option makes the plug-in read more from the store's pages: the rating, front
            // and back cover images, genres, tags and author pictures.
            plugin.IsAdvancedSearch = true;
            plugin.IsGetSubjects = true;
            plugin.IsGetTags = true;
            plugin.IsSearchAuthors = true;
            plugin.Searching("SQL");
            var book = plugin.Results.Single();
            // The rating is text that uses a comma as its decimal mark.
            Assert.Equal("4,5", book.Rating);
            Assert.Equal(service + "/images/0306406152-front-large.jpg", book.LargeImage);
            Assert.Equal(service + "/images/0306406152-back-large.jpg", book.BackImage);
            Assert.Equal(new[] { "Databases", "SQL" }, book.Genres);
            Assert.Equal(new[] { "sql", "databases" }, book.Tags);
            Assert.Equal(new[] { "John Doe", "Jane O'Roe" }, book.Authors.Select(a => a.Name));
            // The first author's picture is downloaded. The second author's URL names the
            // silhouette image, and no bytes are kept for it.
            Assert.Equal(placeholder, book.Authors[0].Image);
            Assert.Contains("silhouette_teaser_100", book.Authors[1].ImageURL);
            Assert.Null(book.Authors[1].Image);

            // IsJumbo swaps the large front and back images for the jumbo ones.
            plugin.IsJumbo = true;
            plugin.Searching("SQL");
            Assert.Equal(service + "/images/0306406152-front-jumbo.jpg", plugin.Results.Single().LargeImage);
            Assert.Equal(service + "/images/0306406152-back-jumbo.jpg", plugin.Results.Single().BackImage);

            // No search-inside data: no rating, and the item's own large image.
            plugin.Searching("Pearls");
            Assert.Null(plugin.Results.Single().Rating);
            Assert.Equal(service + "/images/155860832X-LargeImage.jpg", plugin.Results.Single().LargeImage);
        }

        [Fact]
        public void EmptyQueryOrFailingServiceLeaveNoResults()
        {
            var plugin = Plugin();
            plugin.Searching("SQL");
            // An empty query clears the results of the search before it.
            plugin.Searching(string.Empty);
            Assert.Empty(plugin.Results);

            // A free port with nothing listening makes the request fail, which leaves empty
            // results and a zero total.
            var down = Plugin("http://127.0.0.1:" + ServiceFixture.FreePort());
            down.Searching("SQL");
            Assert.Empty(down.Results);
            Assert.Equal(0, down.TotalBaseBookInfos);

            // A wrong secret key: the service refuses the signature.
            using (var strict = new Server(ServiceFixture.FreePort(), "another secret"))
            {
                var refused = Plugin(strict.BaseUrl);
                refused.Searching("SQL");
                Assert.Empty(refused.Results);
                Assert.Equal(0, refused.TotalPages);
            }
        }

        [Fact]
        public void SimilarBooksAreReportedThroughTheWorker()
        {
            var found = new List<BaseBookInfo>();
            var worker = new ExtendedBackgroundWorker();
            var similar = PointAt(new AmazonSimilar(worker), service);
            var done = new ManualResetEventSlim();
            worker.DoWork += (s, e) => similar.Find("Practical SQL");
            // Progress handlers may run on threads other than the test's, so the list is locked
            // each time it is touched.
            worker.ProgressChanged += (s, e) => { lock (found) found.Add((BaseBookInfo)e.UserState); };
            worker.RunWorkerCompleted += (s, e) => done.Set();
            worker.RunWorkerAsync();
            // The test waits up to 20 seconds for completion and then up to 5 more for both
            // reports, rather than assume they all arrived first. Titles are sorted ordinally
            // because the order of arrival is not fixed.
            Assert.True(done.Wait(20000));
            Assert.True(SpinWait.SpinUntil(() => { lock (found) return found.Count == 2; }, 5000));
            Assert.Equal(new[] { "Programming Pearls of Compilers", "Programming in Pascal" }, found.Select(b => b.Title).OrderBy(t => t, StringComparer.Ordinal));
        }

        [Fact]
        public void DownloaderGivesPagesBytesOrNothing()
        {
            var tags = service + "/gp/product/tags-on-product/0306406152";
            // Download returns the page as text, an empty string for a missing page and null for
            // an empty address. DownloadBytes returns the bytes, or null for a missing page.
            Assert.Contains("tag=\"sql\"", Downloader.Download(tags, Encoding.UTF8));
            Assert.Equal(string.Empty, Downloader.Download(service + "/missing", Encoding.UTF8));
            Assert.Null(Downloader.Download(string.Empty, Encoding.UTF8));
            Assert.Equal(placeholder, Downloader.DownloadBytes(service + "/images/cover.jpg"));
            Assert.Null(Downloader.DownloadBytes(service + "/missing"));

            // Given a null container, the call creates one and hands it back. Later calls keep
            // using that same object, whether or not the page is missing.
            CookieContainer cookies = null;
            Assert.Contains("tag=\"databases\"", Downloader.Download(tags, ref cookies));
            var first = cookies;
            Assert.NotNull(first);
            Downloader.Download(tags, ref cookies);
            Assert.Same(first, cookies);
            Assert.Equal(string.Empty, Downloader.Download(service + "/missing", ref cookies));
        }
    }
}
