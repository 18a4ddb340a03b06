/*
 * Holds book metadata, mostly as raw strings such as ISBNs, dimensions, dates and prices, for
 * display and binding. Each notifying setter stores the value and raises a change notification
 * through the Model base even when the value is unchanged, while the plain auto-properties raise
 * none. AuthorsToString, and the AllAuthors property built on it, render the author list in 'First
 * Last' order. GetSavingName derives a file-name-safe string from the ISBNs. Genres and Tags start
 * as empty lists, and Authors is created on its first read.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Waf.Foundation;

namespace SoltaRia.AEM.Domain
{
    public class BaseBookInfo : Model, IBaseBookInfo
    {
        /// <summary>
        /// Genres and Tags start empty so callers can add to them at once. Their setters accept any
        /// value, including null, so this holds only until they are reassigned.
        /// </summary>
        public BaseBookInfo()
        {
            this.genres = new List<string>();
            this.tags = new List<string>();
        }

        /// <summary>
        /// Computed from Authors on every read. It raises no notification of its own, and setting
        /// Authors raises only 'Authors'.
        /// </summary>
        public string AllAuthors
        {
            get { return AuthorsToString(); }
        }

        private byte[] thumb;
        public byte[] Thumb
        {
            get { return thumb; }
            set
            {
                thumb = value;
                RaisePropertyChanged("Thumb");
            }
        }

        private string title;
        public string Title
        {
            // A null title is read back as an empty string, so string operations on Title never
            // meet null.
            get { return title ?? string.Empty; }
            set
            {
                title = value;
                RaisePropertyChanged("Title");
            }
        }

        private List<BaseAuthorInfo> authors;
        public List<BaseAuthorInfo> Authors
        {
            // Created lazily, so the getter never returns null, even after the setter was given
            // null.
            get
            {
                if (authors == null)
                {
                    authors = new List<BaseAuthorInfo>();
                }
                return authors;
            }
            set
            {
                authors = value;
                RaisePropertyChanged("Authors");
            }
        }

        private string publisher;
        public string Publisher
        {
            get { return publisher; }
            set
            {
                publisher = value;
                RaisePropertyChanged("Publisher");
            }
        }

        private List<string> genres;
        public List<string> Genres
        {
            get { return genres; }
            set
            {
                genres = value;
                RaisePropertyChanged("Genres");
            }
        }
        private List<string> tags;
        public List<string> Tags
        {
            get { return tags; }
            set
            {
                tags = value;
                RaisePropertyChanged("Tags");
            }
        }

        private string description;
        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                RaisePropertyChanged("Description");
            }
        }

        private string binding;
        public string Binding
        {
            get { return binding; }
            set
            {
                binding = value;
                RaisePropertyChanged("Binding");
            }
        }

        /// <summary>
        /// This value and the page count, dimensions and weight below are kept as text exactly as
        /// supplied; nothing here parses or checks them.
        /// </summary>
        private string publicationDate;
        public string PublicationDate
        {
            get { return publicationDate; }
            set
            {
                publicationDate = value;
                RaisePropertyChanged("PublicationDate");
            }
        }

        private string toc;
        public string TOC
        {
            get { return toc; }
            set
            {
                toc = value;
                RaisePropertyChanged("TOC");
            }
        }

        private string numberOfPages;
        public string NumberOfPages
        {
            get { return numberOfPages; }
            set
            {
                numberOfPages = value;
                RaisePropertyChanged("NumberOfPages");
            }
        }

        private string iSBN10;
        public string ISBN10
        {
            get { return iSBN10; }
            set
            {
                iSBN10 = value;
                RaisePropertyChanged("ISBN10");
            }
        }

        private string iSBN13;
        public string ISBN13
        {
            get { return iSBN13; }
            set
            {
                iSBN13 = value;
                RaisePropertyChanged("ISBN13");
            }
        }
        private string edition;
        public string Edition
        {
            get { return edition; }
            set
            {
                edition = value;
                RaisePropertyChanged("Edition");
            }
        }

        private string length;
        public string Length
        {
            get { return length; }
            set
            {
                length = value;
                RaisePropertyChanged("Length");
            }
        }

        private string weight;
        public string Weight
        {
            get { return weight; }
            set
            {
                weight = value;
                RaisePropertyChanged("Weight");
            }
        }

        /// <summary>
        /// Like SmallImage, LargeImage, BackImage, DetailUrl, Identificator, Rating and IsValid,
        /// this is a plain auto-property, so setting it raises no change notification.
        /// </summary>
        public string Exception { get; set; }
        private string width;
        public string Width
        {
            get { return width; }
            set
            {
                width = value;
                RaisePropertyChanged("Width");
            }
        }

        private string height;
        public string Height
        {
            get { return height; }
            set
            {
                height = value;
                RaisePropertyChanged("Height");
            }
        }

        public string SmallImage { get; set; }

        public string LargeImage { get; set; }

        public string BackImage { get; set; }

        public string DetailUrl { get; set; }

        private string formatedPrice;
        public string FormatedPrice
        {
            get { return formatedPrice; }
            set
            {
                formatedPrice = value;
                RaisePropertyChanged("FormatedPrice");
            }
        }

        private string series;
        public string Series
        {
            get { return series; }
            set
            {
                series = value;
                RaisePropertyChanged("Series");
            }
        }

        public string Identificator { get; set; }

        private string language;
        public string Language
        {
            get { return language; }
            set
            {
                language = value;
                RaisePropertyChanged("Language");
            }
        }

        public string Rating { get; set; }

        /// <summary>
        /// Builds a comma-separated list, skipping null entries and reversing 'Last, First' names,
        /// so authors 'Doe, Jane' and 'Poe' give 'Jane Doe, Poe'. Only the first two
        /// comma-separated parts of a name are used, and a name without a comma is just trimmed.
        /// </summary>
        public string AuthorsToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int index = 0; index < Authors.Count; index++)
            {
                if (Authors.ToArray()[index] != null)
                {
                    BaseAuthorInfo author = Authors.ToArray()[index];
                    string[] authorFnLn = author.Name.Split(new[] { ',' });

                    // The separator goes before each appended name except while nothing has been
                    // written yet.
                    if (sb.Length != 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(authorFnLn.Length > 1 ? string.Format("{0} {1}",
                                    authorFnLn[1].Trim(),
                                    authorFnLn[0].Trim()
                                                    ) : author.Name.Trim());
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Prefers ISBN13, then ISBN10, and otherwise the literal 'cover'; no extension is added.
        /// For ISBN13 '978-0-306-40615-7' the result is that same text, since hyphens are valid in
        /// file names.
        /// </summary>
        public string GetSavingName()
        {
            string fileName = "cover";

            if (!string.IsNullOrEmpty(ISBN13))
            {
                fileName = ISBN13;
            }
            else if (!string.IsNullOrEmpty(ISBN10))
            {
                fileName = ISBN10;
            }

            if (string.IsNullOrEmpty(fileName))
            {
                fileName = Title;
            }

            // Every character that Path.GetInvalidFileNameChars reports for the current platform,
            // such as '/' or ':' on Windows, is deleted rather than replaced.
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            foreach (char invalidFileNameChar in invalidFileNameChars)
            {
                fileName = fileName.Replace(invalidFileNameChar.ToString(), string.Empty);
            }
            return fileName;
        }

        public bool IsValid { get; set; }

        private string lccn;
        public string LCCN
        {
            get { return lccn; }
            set
            {
                lccn = value;
                RaisePropertyChanged("LCCN");
            }
        }

        private string dewey;
        public string Dewey
        {
            get { return dewey; }
            set
            {
                dewey = value;
                RaisePropertyChanged("Dewey");
            }
        }

        private string lcCall;
        public string LcCall
        {
            get { return lcCall; }
            set
            {
                lcCall = value;
                RaisePropertyChanged("LcCall");
            }
        }
    }
}
