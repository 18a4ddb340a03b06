// Stand-in for the Amazon Product Advertising SOAP service (API 2010-10-01) and the store pages the
// plug-in reads, which can't be reached here: an HTTP server on 127.0.0.1 answering from its own
// small catalogue (catalogue.xml).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace AmazonService
{
    public class Server : IDisposable
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Aws = "http://webservices.amazon.com/AWSECommerceService/2010-10-01";
        private static readonly XNamespace Security = "http://security.amazonaws.com/doc/2007-01-01/";
        private const int PageSize = 10;

        private readonly HttpListener listener = new HttpListener();
        private readonly string secretKey;
        private readonly List<XElement> books;
        private readonly byte[] placeholder;

        /// <summary>
        /// The address the server answers on, also the host of the image and detail links it gives.
        /// </summary>
        public string BaseUrl { get; private set; }

        public Server(int port, string secretKey)
        {
            this.secretKey = secretKey;
            books = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.xml")).Root.Elements("book").ToList();
            placeholder = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "placeholder.png"));
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var request = context.Request;
                var path = request.Url.AbsolutePath;
                if (request.HttpMethod == "POST" && path == "/onca/soap")
                    AnswerSoap(context);
                else if (path.StartsWith("/images/"))
                    Write(response, 200, "image/png", placeholder);
                else
                {
                    var page = Page(path, request.QueryString);
                    if (page == null)
                        Write(response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
                    else
                        Write(response, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(page));
                }
            }
            catch (Exception e)
            {
                Write(response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
            }
        }

        private static void Write(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private XElement Book(string asin)
        {
            return books.FirstOrDefault(b => (string)b.Attribute("asin") == asin);
        }

        /// <summary>
        /// The store pages: search-inside data, tags and the authors teaser; null for what it doesn't
        /// hold.
        /// </summary>
        private string Page(string path, System.Collections.Specialized.NameValueCollection query)
        {
            if (path == "/gp/search-inside/service-data" && query["method"] == "getBookData")
            {
                var book = Book(query["asin"]);
                if (book == null || book.Attribute("rating") == null)
                    return null;
                var asin = (string)book.Attribute("asin");
                Func<string, string> map = size => string.Join(",", new[] { "front", "back" }.Select(c => string.Format("\"{0}\":\"{1}/images/{2}-{3}-{4}.jpg\"",
                    (string)book.Attribute(c), BaseUrl.Substring("http:".Length), asin, c, size)));
                return string.Format("sitbBookData = {{\"asin\":\"{0}\",\"reviewStars\":\"{1}/images/ratings/stars-{2}.gif\",\"largeImageUrls\":{{{3}}},\"jumboImageUrls\":{{{4}}},\"toc\":[[\"Front Cover\",{5},1],[\"Back Cover\",{6},1]]}};",
                    asin, BaseUrl, (string)book.Attribute("rating"), map("large"), map("jumbo"), (string)book.Attribute("front"), (string)book.Attribute("back"));
            }
            const string tags = "/gp/product/tags-on-product/";
            if (path.StartsWith(tags))
            {
                var book = Book(path.Substring(tags.Length));
                return book == null ? null : "<html><body>" + string.Concat(book.Elements("tag").Select(t =>
                    string.Format("<a class=\"tag\" tag=\"{0}\" href=\"/tags/{0}\">{0}</a>", WebUtility.HtmlEncode(t.Value)))) + "</body></html>";
            }
            if (path == "/gp/product/features/entity-teaser/books-entity-teaser-ajax.html")
            {
                var book = Book(query["ASIN"]);
                return book == null ? null : "<div>" + string.Concat(book.Elements("author").Select(a =>
                    string.Format("<img src=\"{0}/images/{1}.jpg\" width=\"100\" alt=\"{2}\" />", BaseUrl,
                        (bool)a.Attribute("photo") ? "authors/" + Uri.EscapeDataString(a.Value) : "silhouette_teaser_100", WebUtility.HtmlEncode(a.Value)))) + "</div>";
            }
            return null;
        }

        /// <summary>
        /// ItemSearch and ItemLookup, for requests whose signature headers check out with the secret
        /// key; a SOAP fault otherwise.
        /// </summary>
        private void AnswerSoap(HttpListenerContext context)
        {
            var envelope = XDocument.Load(context.Request.InputStream);
            var operation = envelope.Root.Element(Soap + "Body").Elements().First();
            XElement answer;
            if (!Signed(envelope, operation.Name.LocalName))
                answer = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", "The request signature does not match."));
            else
            {
                var request = operation.Element(Aws + "Request");
                // Only the first ResponseGroup is read here, while the real service merges all the
                // groups a request names.
                var group = (string)request.Element(Aws + "ResponseGroup") ?? "Small";
                if (operation.Name.LocalName == "ItemLookup")
                    answer = new XElement(Aws + "ItemLookupResponse", new XElement(Aws + "Items",
                        request.Elements(Aws + "ItemId").Select(id => Book(id.Value)).Where(b => b != null).Select(b => Item(b, group))));
                else
                {
                    // SearchIndex is ignored and every book is searched; the real service requires
                    // a SearchIndex for ItemSearch and searches only within it.
                    var words = ((string)request.Element(Aws + "Keywords") ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    var found = books.Where(b => words.Length > 0 && words.All(w => Text(b).IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
                    int page = Math.Max(1, (int?)request.Element(Aws + "ItemPage") ?? 1);
                    answer = new XElement(Aws + "ItemSearchResponse", new XElement(Aws + "Items",
                        new XElement(Aws + "TotalResults", found.Count),
                        new XElement(Aws + "TotalPages", (found.Count + PageSize - 1) / PageSize),
                        found.Skip((page - 1) * PageSize).Take(PageSize).Select(b => Item(b, group))));
                }
            }
            var body = Encoding.UTF8.GetBytes(new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", answer))).ToString());
            Write(context.Response, answer.Name.LocalName == "Fault" ? 500 : 200, "text/xml; charset=utf-8", body);
        }

        /// <summary>
        /// Checks only that a key id is present and that the signature matches; the real service
        /// also rejects unknown key ids and timestamps too far from its own clock.
        /// </summary>
        private bool Signed(XDocument envelope, string operation)
        {
            var header = envelope.Root.Element(Soap + "Header");
            if (header == null)
                return false;
            var timestamp = (string)header.Element(Security + "Timestamp");
            var signature = (string)header.Element(Security + "Signature");
            if (header.Element(Security + "AWSAccessKeyId") == null || timestamp == null || signature == null)
                return false;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secretKey)))
                return signature == Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(operation + timestamp)));
        }

        private static string Text(XElement book)
        {
            return string.Join(" ", new[] { (string)book.Attribute("title"), (string)book.Attribute("asin"), (string)book.Attribute("ean") }
                .Concat(book.Elements("author").Select(a => a.Value)));
        }

        private XElement Item(XElement book, string group)
        {
            var asin = (string)book.Attribute("asin");
            Func<string, XElement> attribute = name => book.Attribute(name.ToLowerInvariant()) == null ? null : new XElement(Aws + name, (string)book.Attribute(name.ToLowerInvariant()));
            Func<string, string, XElement> dimension = (name, units) => book.Attribute(name.ToLowerInvariant()) == null ? null :
                new XElement(Aws + name, new XAttribute("Units", units), (string)book.Attribute(name.ToLowerInvariant()));
            Func<string, XElement> image = name => new XElement(Aws + name, new XElement(Aws + "URL", string.Format("{0}/images/{1}-{2}.jpg", BaseUrl, asin, name)));
            var item = new XElement(Aws + "Item", new XElement(Aws + "ASIN", asin),
                new XElement(Aws + "DetailPageURL", string.Format("{0}/dp/{1}%3FSubscriptionId%3DYOUR_AWS_ACCESS_KEY_ID%26tag%3Dws%26linkCode%3Dxm2", BaseUrl, asin)));
            if (group == "Similarities")
            {
                var similar = ((string)book.Attribute("similar") ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                item.Add(new XElement(Aws + "SimilarProducts", similar.Select(s => new XElement(Aws + "SimilarProduct", new XElement(Aws + "ASIN", s)))));
                return item;
            }
            // Images are added for every group except Similarities, though the real Small group,
            // which is the default, returns no images.
            item.Add(image("SmallImage"), image("MediumImage"), image("LargeImage"),
                new XElement(Aws + "ItemAttributes",
                    book.Elements("author").Select(a => new XElement(Aws + "Author", a.Value)),
                    attribute("Binding"), new XElement(Aws + "EAN", (string)book.Attribute("ean")), attribute("Edition"), new XElement(Aws + "ISBN", asin),
                    new XElement(Aws + "Languages", book.Elements("language").Select(l => new XElement(Aws + "Language", new XElement(Aws + "Name", l.Value), new XElement(Aws + "Type", (string)l.Attribute("type"))))),
                    book.Attribute("price") == null ? null : new XElement(Aws + "ListPrice", new XElement(Aws + "FormattedPrice", (string)book.Attribute("price"))),
                    attribute("Manufacturer"),
                    book.Attribute("pages") == null ? null : new XElement(Aws + "NumberOfPages", (string)book.Attribute("pages")),
                    new XElement(Aws + "PackageDimensions", dimension("Height", "hundredths-inches"), dimension("Length", "hundredths-inches"),
                        dimension("Weight", "hundredths-pounds"), dimension("Width", "hundredths-inches")),
                    book.Attribute("date") == null ? null : new XElement(Aws + "PublicationDate", (string)book.Attribute("date")),
                    attribute("Publisher"), attribute("Title")),
                new XElement(Aws + "EditorialReviews", book.Elements("review").Select(r => new XElement(Aws + "EditorialReview", new XElement(Aws + "Source", "Product Description"), new XElement(Aws + "Content", r.Value)))));
            if (group == "Large")
                item.Add(new XElement(Aws + "BrowseNodes", book.Elements("node").Select(n => new XElement(Aws + "BrowseNode", new XElement(Aws + "Name", n.Value)))));
            return item;
        }
    }
}
