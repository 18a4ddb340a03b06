/*
 * Runs a product search against a web service and turns the returned items into BaseBookInfo
 * records, which it can then fill in further from store pages. Searching clears Results,
 * normalizes an ISBN query, fetches one page of items and passes each one to ItemToBaseBookInfo.
 * That method converts the item with ConvertToBaseBookInfo and then, depending on the flag
 * properties, adds cover URLs and a rating from the book-data page, browse-node genres, tags and
 * authors. Each helper downloads text through Downloader and pulls values out with regular
 * expressions. TotalBaseBookInfos and TotalPages are filled by the same search call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SoltaRia.AEM.Domain;
using System.Web;
using AmazonNewApi.com.amazon.webservices;
using AmazonHelper.Properties;
namespace AmazonHelper
{
    /// <summary>
    /// Base for the Amazon plug-ins. It runs a product search, turns each item into a BaseBookInfo and
    /// can enrich it from store pages. Derived classes supply Name and Site.
    /// </summary>
    public abstract class AmazonBase : IPluginBase
    {
        public string SearchInsideAfter = "/ref=sib_dp_pt/102-4499764-9330511#reader-link";
        public string SearchInsideBefore = "http://www.amazon.com/gp/reader/";
        public string AMAZON_COM_WS = "https://ecs.amazonaws.com/onca/soap?Service=AWSECommerceService/2010-10-01";
        public string RegBookParamLine = @"sitbBookData = {.*};";
        public string RegFrontCover = @"\[""Front Cover"",(\d+),1\]";
        public string RegBackCover = @"\[""Back Cover"",(\d+),1\]";
        /// <summary>
        /// {0} takes the ASIN. SearchInside reads the rating and the cover URL maps from this
        /// response.
        /// </summary>
        public string BOOKDATA_JSON = "http://www.amazon.com/gp/search-inside/service-data?method=getBookData&asin={0}";
        /// <summary>
        /// {0} takes the value SearchTags is given, which is the book's ISBN10 rather than an ASIN.
        /// </summary>
        public string TAGS_HTML = "http://www.amazon.com/gp/product/tags-on-product/{0}";
        /// <summary>
        /// {0} takes the ISBN10 passed by ItemToBaseBookInfo. SearchAuthors scans this page for img
        /// tags.
        /// </summary>
        public string AUTHORS_HTML = "http://www.amazon.com/gp/product/features/entity-teaser/books-entity-teaser-ajax.html?ASIN={0}";
        /// <summary>
        /// Used by SearchSubjects, with {0} set to the ASIN.
        /// </summary>
        public string REQUEST_BOOK_URL = "http://www.amazon.com/reader/{0}?_encoding=UTF8";

        /// <summary>
        /// Group 1 is the page number of the back-cover entry and may be empty. The second number
        /// can be anything. For the text ["Back Cover",12,3] the capture is "12".
        /// </summary>
        public string RegBackCoverPage = @"\[""Back Cover"",(\d*),\d*\]";
        /// <summary>
        /// The front-cover counterpart of RegBackCoverPage. ["Front Cover",3,7] yields "3".
        /// </summary>
        public string RegFrontCoverPage = @"\[""Front Cover"",(\d*),\d*\]";
        /// <summary>
        /// The page number captured above replaces {0}. For page 3 the pattern becomes "3":"(.*?)",
        /// which captures the URL paired with key 3 in the jumbo or large image map.
        /// </summary>
        public string RegCover = @"""{0}"":""(.*?)""";
        public Encoding SiteEncoding = Encoding.GetEncoding("utf-8");

        /// <summary>
        /// Group 1 holds the HTML from the category heading up to the next closing div.
        /// SearchSubjects adds Singleline so the match can cross line breaks.
        /// </summary>
        public string RegCategory = @"<h2>Look for Similar Items by Category</h2>(.*?)</div>";

        /// <summary>
        /// Set only when an item fails to convert, and cleared before each item, so that
        /// ItemToBaseBookInfo copies no earlier item's message onto the book it adds.
        /// </summary>
        private string Exception { get; set; }
        
        /// <summary>
        /// Флаг расширенного поиска
        /// </summary>
        public bool IsAdvancedSearch { get; set; }
        /// <summary>
        /// Получить обложку большого размера
        /// </summary>
        public bool IsJumbo { get; set; }
        /// <summary>
        /// Получить категории/подкатегории
        /// </summary>
        public bool IsGetSubjects { get; set; }
        /// <summary>
        /// Получить тэги
        /// </summary>
        public bool IsGetTags { get; set; }
        /// <summary>
        /// Получить авторов
        /// </summary>
        public bool IsSearchAuthors { get; set; }

        /// <summary>
        /// Результат поиска в формате BaseBookInfo
        /// </summary>
        private readonly List<BaseBookInfo> listBaseBookInfos = new List<BaseBookInfo>();
        /// <summary>
        /// Результат поиска в формате BaseBookInfo
        /// </summary>
        public List<BaseBookInfo> Results
        {
            // Returns the live list rather than a copy. A caller holding it will see it cleared
            // and refilled by the next Searching call.
            get { return listBaseBookInfos; }
        }

        /// <summary>
        /// The result page requested from the service. It starts at 1.
        /// </summary>
        public int ItemPage { get; set; }
        /// <summary>
        /// Searching writes this field and totalPages through out arguments. That is why these are
        /// backing fields rather than auto-properties, since C# cannot pass a property as out.
        /// </summary>
        private int totalBaseBookInfos;
        public int TotalBaseBookInfos
        {
            get { return totalBaseBookInfos; }
            set { totalBaseBookInfos = value; }
        }
        private int totalPages = 0;
        public int TotalPages
        {
            get { return totalPages; }
            set { totalPages = value; }
        }

        /// <summary>
        /// Название плагина
        /// </summary>
        public virtual string Name
        {
            // Returns an empty string unless a derived class overrides it.
            get { return string.Empty; }
        }

        /// <summary>
        /// Иконка плагина
        /// </summary>
        public byte[] Icon
        {
            // Each read goes through the resource manager, which returns the embedded "amazon"
            // bytes.
            get { return Resources.amazon; }
        }

        public virtual bool IsChecked { get; set; }

        /// <summary>
        /// сайт с которым работает плагин
        /// </summary>
        public virtual string Site { get; set; }

        /// <summary>
        /// The plug-in shows its Site text wherever ToString is used. This is null until Site is
        /// set.
        /// </summary>
        public override string ToString()
        {
            return Site;
        }

        /// <summary>
        /// Ключ для получения доступа к сайту
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Defaults are page 1 with advanced search on. All the other flags start false.
        /// </summary>
        protected AmazonBase()
        {
            ItemPage = 1;
            IsAdvancedSearch = true;
        }

        /// <summary>
        /// Synchronous, and it replaces Results with the books from a single page. Every per-item
        /// failure is caught so that the remaining items are still processed.
        /// </summary>
        public void Searching(string searchquery)
        {
            // The list is cleared before the empty-query check, so a null or empty query leaves
            // Results empty instead of showing the previous search.
            listBaseBookInfos.Clear();
            if (string.IsNullOrEmpty(searchquery))
                return;

            string actualSearchQuery = searchquery.Trim();
            // The ISBN check runs on the untrimmed input. Only when it passes are hyphens and
            // spaces stripped, so "978-0-13-110362-7" is sent as "9780131103627". Any other query
            // is only trimmed.
            if (ISBN.CheckISBN10(searchquery) || ISBN.CheckISBN13(searchquery))
                actualSearchQuery = searchquery.Replace("-", string.Empty).Replace(" ", string.Empty).Trim();

            Item[] items = Search.GetSearchResult("YOUR_AWS_ACCESS_KEY_ID", "YOUR_AWS_SECRET_KEY", actualSearchQuery, AMAZON_COM_WS, ItemPage, out totalBaseBookInfos, out totalPages);
            // If the service returns no items, Results stays empty. The totals still hold whatever
            // the search call wrote.
            if(items == null)
                return;
            foreach (Item item in items)
            {
                // Each item gets its own try, so one item that throws (for example on a failed
                // page parse) is skipped without ending the loop.
                try
                {
                    Exception = null;
                    ItemToBaseBookInfo(item);
                }
                catch (Exception ex)
                {
                    Exception = ex.Message;
                }
            }
        }

        /// <summary>
        /// The order of steps matters. SearchInside may set LargeImage first, and only afterwards
        /// does the item's own large image fill a gap. Genres, tags and authors are then added,
        /// each costing its own network request. The book is added to Results only at the end.
        /// </summary>
        private void ItemToBaseBookInfo(Item item)
        {
            BaseBookInfo res = ConvertToBaseBookInfo(item);
            if (IsAdvancedSearch)
            {
                var surl = string.Format(BOOKDATA_JSON, item.ASIN, 1);
                SearchInside(res, surl);
            }

            // A cover found on the book-data page takes priority. The service image is a fallback
            // only.
            if (string.IsNullOrEmpty(res.LargeImage) && item.LargeImage != null)
            {
                res.LargeImage = item.LargeImage.URL;
            }

            // Every browse-node name except "Books", "All product" and "Subjects" is appended to
            // Genres. No de-duplication happens here.
            if (IsGetSubjects && item.BrowseNodes != null && item.BrowseNodes.BrowseNode != null)
            {
                foreach (var node in item.BrowseNodes.BrowseNode)
                {
                    switch (node.Name)
                    {
                        case "Books":
                        case "All product":
                        case "Subjects":
                            break;
                        default:
                            res.Genres.Add(node.Name);
                            break;
                    }
                }
            }
            if (IsGetTags)
            {
                // Tags and authors are looked up by ISBN10, which comes from ItemAttributes.ISBN
                // and can be unset.
                foreach (string tag in SearchTags(res.ISBN10))
                {
                    res.Tags.Add(tag);
                }
            }
            if (IsSearchAuthors)
            {
                var authorsInfo = SearchAuthors(res.ISBN10);
                // Scraped authors replace the service's author list only when at least one was
                // found. Otherwise the list from ConvertToBaseBookInfo stays.
                if (authorsInfo.Count > 0)
                {
                    res.Authors = authorsInfo;
                }
            }

            res.Exception = Exception;
            // Items without a title, such as those lacking ItemAttributes, are dropped.
            if (!string.IsNullOrEmpty(res.Title))
                listBaseBookInfos.Add(res);
        }

        /// <summary>
        /// Maps a service item onto a BaseBookInfo. The only network access is the thumbnail download.
        /// It is static so AmazonSimilar can reuse it, and without ItemAttributes every text field
        /// stays unset.
        /// </summary>
        public static BaseBookInfo ConvertToBaseBookInfo(Item item)
        {
            var res = new BaseBookInfo();

            if (item.ItemAttributes != null)
            {
                res.Title = item.ItemAttributes.Title;
                res.Edition = item.ItemAttributes.Edition;
                res.ISBN10 = item.ItemAttributes.ISBN;
                res.NumberOfPages = item.ItemAttributes.NumberOfPages;
                string pub = item.ItemAttributes.Publisher;
                // An empty or null Publisher falls back to Manufacturer.
                res.Publisher = string.IsNullOrEmpty(pub) ? item.ItemAttributes.Manufacturer : pub;

                // Only the first editorial review becomes the description.
                if (item.EditorialReviews != null && item.EditorialReviews.Length > 0)
                    res.Description = item.EditorialReviews[0].Content;

                if (item.ItemAttributes.ListPrice != null)
                    res.FormatedPrice = item.ItemAttributes.ListPrice.FormattedPrice;

                res.ISBN13 = item.ItemAttributes.EAN;
                res.Binding = item.ItemAttributes.Binding;
                res.PublicationDate = item.ItemAttributes.PublicationDate;

                // Each dimension is stored as its Value's string with no unit. A missing dimension
                // stays unset.
                if (item.ItemAttributes.PackageDimensions != null)
                {
                    if (item.ItemAttributes.PackageDimensions.Weight != null)
                        res.Weight = item.ItemAttributes.PackageDimensions.Weight.Value.ToString();
                    if (item.ItemAttributes.PackageDimensions.Height != null)
                        res.Height = item.ItemAttributes.PackageDimensions.Height.Value.ToString();
                    if (item.ItemAttributes.PackageDimensions.Length != null)
                        res.Length = item.ItemAttributes.PackageDimensions.Length.Value.ToString();
                    if (item.ItemAttributes.PackageDimensions.Width != null)
                        res.Width = item.ItemAttributes.PackageDimensions.Width.Value.ToString();
                }

                if (item.ItemAttributes.Author != null)
                {
                    foreach(var a in item.ItemAttributes.Author)
                        res.Authors.Add(new BaseAuthorInfo(a));
                }

                // Language is set only when an entry has Type "Original Language". Otherwise it
                // stays unset.
                if (item.ItemAttributes.Languages != null && item.ItemAttributes.Languages.Any())
                {
                    var original = item.ItemAttributes.Languages.FirstOrDefault(l => l.Type == "Original Language");
                    if(original != null)
                        res.Language = original.Name;
                }
            }

            // The medium image is used if its URL is non-empty, then the small image's URL, then
            // an empty string. With an empty string DownloadBytes returns null, so Thumb ends up
            // null.
            string urlimage = item.MediumImage != null && !string.IsNullOrEmpty(item.MediumImage.URL) ? item.MediumImage.URL :
                item.SmallImage != null ? item.SmallImage.URL : string.Empty;
            res.Thumb = Downloader.DownloadBytes(urlimage);
            // DetailPageURL is dereferenced without a check. The Replace rewrites the URL-encoded
            // tag parameter value "ws" in the link.
            string detailUrl = item.DetailPageURL.Replace(@"tag%3Dws", @"tag%3DYOUR_ASSOCIATE_TAG");
            res.DetailUrl = detailUrl;
            return res;
        }

        /// <summary>
        /// Returns one entry per li under the category heading, joining that item's link texts with
        /// " / ". Links "Fiction" and "Mystery" give "Fiction / Mystery". An li with no links adds
        /// an empty string. If the heading is absent, the array is empty.
        /// </summary>
        string[] SearchSubjects(string ASIN)
        {
            var surl = string.Format(REQUEST_BOOK_URL, ASIN, 1);
            List<string> subjects = new List<string>();
            var sdata = Downloader.Download(surl, SiteEncoding);

            var reg = new System.Text.RegularExpressions.Regex(RegCategory, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
            var m = reg.Match(sdata);
            if (m.Success)
            {
                var part = m.Groups[1].Value;
                var liregex = @"<li>(.*?)</li>";
                var li = new System.Text.RegularExpressions.Regex(liregex, System.Text.RegularExpressions.RegexOptions.Singleline);
                foreach (System.Text.RegularExpressions.Match match in li.Matches(part))
                {
                    var litext = match.Groups[1].Value;
                    var hreg = @"<a href="".*?"">(.*?)</a>";
                    var cat = new System.Text.RegularExpressions.Regex(hreg, System.Text.RegularExpressions.RegexOptions.Singleline);
                    StringBuilder sbc = new StringBuilder();
                    foreach (System.Text.RegularExpressions.Match amatch in cat.Matches(litext))
                    {
                        string val = amatch.Groups[1].Value;
                        if (sbc.Length == 0)
                        {
                            sbc.Append(val);
                        }
                        else
                        {
                            sbc.AppendFormat(" / {0}", val);
                        }
                    }
                    subjects.Add(sbc.ToString());
                }
            }
            return subjects.ToArray();
        }

        /// <summary>
        /// Returns every tag="..." attribute value on the tags page in page order, duplicates
        /// included. It returns an empty array when nothing matches.
        /// </summary>
        IEnumerable<string> SearchTags(string asin)
        {
            var surl = string.Format(TAGS_HTML, asin, 1);
            List<string> tags = new List<string>();
            var sdata = Downloader.Download(surl, SiteEncoding);

            var treg = @"tag=""(.*?)""";
            var tagsreg = new System.Text.RegularExpressions.Regex(treg, System.Text.RegularExpressions.RegexOptions.Singleline);
            foreach (System.Text.RegularExpressions.Match match in tagsreg.Matches(sdata))
            {
                string tag = match.Groups[1].Value;
                tags.Add(tag);
            }
            return tags.ToArray();
        }

        /// <summary>
        /// Every img tag on the page whose src comes before alt becomes an author. The name is the
        /// HTML-decoded alt text and ImageURL is the src.
        /// </summary>
        List<BaseAuthorInfo> SearchAuthors(string ASIN)
        {
            var authors = new List<BaseAuthorInfo>();
            var surl = string.Format(AUTHORS_HTML, ASIN, 1);
            var sdata = Downloader.Download(surl, SiteEncoding);

            var imgreg = @"<img src=""(.*?)"".*?alt=""(.*?)"".*?/>";
            var imgsreg = new System.Text.RegularExpressions.Regex(imgreg, System.Text.RegularExpressions.RegexOptions.Singleline);
            foreach (System.Text.RegularExpressions.Match match in imgsreg.Matches(sdata))
            {
                if (match.Groups.Count > 2)
                {
                    BaseAuthorInfo author = new BaseAuthorInfo();
                    author.Name = HttpUtility.HtmlDecode(match.Groups[2].Value);
                    author.ImageURL = match.Groups[1].Value;
                    // URLs containing "silhouette_teaser_100" are not downloaded, so Image stays
                    // unset for them.
                    if (!author.ImageURL.Contains("silhouette_teaser_100"))
                        author.Image = Downloader.DownloadBytes(author.ImageURL);
                    authors.Add(author);
                }
            }
            return authors;
        }

        /// <summary>
        /// Reads the rating and cover URLs from one downloaded page into res. Fields whose patterns
        /// do not match are left unchanged.
        /// </summary>
        void SearchInside(IBaseBookInfo res, string url)
        {
            var sdata = Downloader.Download(url, SiteEncoding);
            // The first stars-X-Y image URL sets Rating to "X,Y", so stars-4-5 gives "4,5".
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"http://.*?/ratings/stars-(\d)-(\d)\.");
            var m = reg.Match(sdata);
            if (m.Success && m.Groups.Count > 2)
            {
                var srating = string.Format("{0},{1}", m.Groups[1].Value, m.Groups[2].Value);
                res.Rating = srating;
            }

            string partcover = string.Empty;
            // IsJumbo decides which URL map is searched. Both the front and back lookups below use
            // this same map.
            if (IsJumbo)
            {
                // The lazy group stops at the first closing brace, so it captures only a flat
                // key:value map.
                var jumboreg = new System.Text.RegularExpressions.Regex(@"""jumboImageUrls"":{(.*?)}");
                var mjumbo = jumboreg.Match(sdata);
                if (mjumbo.Success)
                {
                    partcover = mjumbo.Groups[1].Value;
                }
            }
            else
            {
                var largereg = new System.Text.RegularExpressions.Regex(@"""largeImageUrls"":{(.*?)}");
                var mlarge = largereg.Match(sdata);
                if (mlarge.Success)
                {
                    partcover = mlarge.Groups[1].Value;
                }
            }

            System.Text.RegularExpressions.Regex regfront = new System.Text.RegularExpressions.Regex(RegFrontCoverPage, System.Text.RegularExpressions.RegexOptions.Multiline);
            var mregfront = regfront.Match(sdata);
            // The page number comes from the whole page, but the URL is looked up only inside
            // partcover. Nothing is set when either the page number or the map is missing.
            if (mregfront.Success && mregfront.Groups.Count > 0)
            {
                var pagenumber = mregfront.Groups[1].Value;
                if (!string.IsNullOrEmpty(partcover))
                {
                    System.Text.RegularExpressions.Regex regcover = new System.Text.RegularExpressions.Regex(string.Format(RegCover, pagenumber), System.Text.RegularExpressions.RegexOptions.Multiline);
                    var mregcover = regcover.Match(partcover);
                    if (mregcover.Success && mregcover.Groups.Count > 0)
                    {
                        var imageUrl = mregcover.Groups[1].Value;
                        res.LargeImage = imageUrl.StartsWith("http://") ? imageUrl : string.Format("http:{0}", imageUrl);
                    }
                }
            }

            // Resolves the back cover the same way and stores it in BackImage.
            System.Text.RegularExpressions.Regex regback = new System.Text.RegularExpressions.Regex(RegBackCoverPage, System.Text.RegularExpressions.RegexOptions.Multiline);
            var mregback = regback.Match(sdata);
            if (mregback.Success && mregback.Groups.Count > 0)
            {
                var pagenumber = mregback.Groups[1].Value;
                if (!string.IsNullOrEmpty(partcover))
                {
                    System.Text.RegularExpressions.Regex regcover = new System.Text.RegularExpressions.Regex(string.Format(RegCover, pagenumber), System.Text.RegularExpressions.RegexOptions.Multiline);
                    var mregcover = regcover.Match(partcover);

                    if (mregcover.Success && mregcover.Groups.Count > 0)
                    {
                        var imageUrl = mregcover.Groups[1].Value;
                        res.BackImage = imageUrl.StartsWith("http://") ? imageUrl : string.Format("http:{0}", imageUrl);
                    }
                }
            }
        }
    }
}
