/*
 * Book is an entity mapped to the "Book" table, and it is also a change-notifying, validatable
 * model that the UI binds to directly. Stored properties go through base.SetProperty.
 * Data-annotation attributes set length and required rules, and [NotMapped] members hold derived
 * display values and state kept only in memory. The four observable collections are wired in the
 * constructor so that edits raise notifications for the joined text lines built from them. The
 * table of contents, description and thumbnail live on a separate BookFull object, which their
 * setters create the first time one of them is written.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Text;
using System.Waf.Foundation;

namespace SoltaRia.AEM.Domain
{
    [Table("Book")]
    public class Book : ValidatableModel, IFormattable
    {
        /// <summary>
        /// Held only in memory, and its setter raises a change notification on every assignment,
        /// even when the value is unchanged.
        /// </summary>
        private bool isISBN13Exists = false;
        private bool isSelected;
        private Guid? publisherId;
        private string language;
        private int pages;
        private string title;
        private Guid? seriesId;
        private Guid bookId;
        private string subTitle;
        private DateTime? publishDate;
        private string isbn10;
        private string isbn13;
        private string format;
        private short? edition;
        private double? height;
        private double? width;
        private double? lenght;
        private string weight;
        private string price;
        private string link;
        private string frontCover;
        private string backCover;
        private DateTime? dateAdd;
        private DateTime? dateLastAccess;
        private short? rating;
        private string custom1;
        private string custom2;
        private string custom3;
        private string custom4;
        private string custom5;
        private string lccn;
        private string lccall;
        private string dewey;
        private Guid? driveIdFrontCover;
        private Guid? driveIdBackCover;
        private Drive driveFrontCover;
        private Drive driveBackCover;
        /// <summary>
        /// Holds the thumbnail, table of contents and description. The Thumb, TOC and Description
        /// setters create it on demand, so it can be null on a loaded book that never had any of
        /// them set.
        /// </summary>
        private BookFull bookFull;
        private Series series;
        private Publisher publisher;

        /// <summary>
        /// Each new book gets a fresh Guid and a placeholder title, and the add, access and publish
        /// dates are all set to the current local time. This makes IsNew true until midnight of the
        /// day it is created.
        /// </summary>
        public Book()
        {
            BookId = Guid.NewGuid();
            Title = Resources.Strings.NewBook;
            DateAdd = DateTime.Now;
            DateLastAccess = DateTime.Now;
            PublishDate = DateTime.Now;
            // The collections are created here, before the handlers are attached. The handlers
            // watch only these instances, so a collection later assigned through one of the public
            // setters raises none of the derived notifications.
            Genres = new ObservableCollection<Genre>();
            Authors = new ObservableCollection<Author>();
            Tags = new ObservableCollection<Tag>();
            BookFiles = new ObservableCollection<BookFile>();

            Genres.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Genres_CollectionChanged);
            Authors.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Authors_CollectionChanged);
            Tags.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Tags_CollectionChanged);
            BookFiles.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(BookFiles_CollectionChanged);
        }

        /// <summary>
        /// SortedBookFiles is computed from BookFiles on each read, so announcing it makes bindings
        /// query the list again in its new order.
        /// </summary>
        private void BookFiles_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("SortedBookFiles");
        }

        private void Tags_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("Tags");
            RaisePropertyChanged("TagsLine");
        }

        /// <summary>
        /// DummyAuthors returns BookId, and announcing it makes any binding on it re-read even
        /// though the id itself has not changed.
        /// </summary>
        private void Authors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("Authors");
            RaisePropertyChanged("AuthorsLine");
            RaisePropertyChanged("DummyAuthors");
        }

        /// <summary>
        /// GenresLine is rebuilt from Genres on every read, so announcing it is enough to refresh
        /// the joined genre text.
        /// </summary>
        private void Genres_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("Genre");
            RaisePropertyChanged("GenresLine");
        }

        private void Book_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        public Guid BookId
        {
            get { return bookId; }
            set { base.SetProperty(ref bookId, value, "BookId"); }
        }

        public Guid? PublisherId
        {
            get { return publisherId; }
            set { base.SetProperty(ref publisherId, value, "PublisherId"); }
        }

        public Guid? SeriesId
        {
            get { return seriesId; }
            set { base.SetProperty(ref seriesId, value, "SeriesId"); }
        }

        /// <summary>
        /// The title must be present and at most 255 characters long. The error messages come from
        /// the resource strings, not from literal text.
        /// </summary>
        [Required(ErrorMessageResourceName = "TitleMandatory", ErrorMessageResourceType = typeof(Resources.Strings))]
        [StringLength(255, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        [Display(Name = "Title")]
        public string Title
        {
            get { return title; }
            set { base.SetProperty(ref title, value, "Title"); }
        }

        [StringLength(255, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        [Display(Name = "SubTitle")]
        public string SubTitle
        {
            get { return subTitle; }
            set { base.SetProperty(ref subTitle, value, "SubTitle"); }
        }

        public DateTime? PublishDate
        {
            get { return publishDate; }
            set { base.SetProperty(ref publishDate, value, "PublishDate"); }
        }

        [Display(Name = "Language")]
        [StringLength(40, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        public string Language
        {
            get { return language; }
            set { base.SetProperty(ref language, value, "Language"); }
        }

        public int Pages
        {
            get { return pages; }
            set { base.SetProperty(ref pages, value, "Pages"); }
        }

        [StringLength(20, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        [Display(Name = "ISBN10")]
        public string ISBN10
        {
            get { return isbn10; }
            set
            {
                // After storing the new value, the 13-digit form is brought into line with it. The
                // backing field is written directly rather than through the ISBN13 setter, which
                // avoids bouncing back into this setter, and ISBN13 is then announced by hand.
                // Once this runs, isbn13 holds whatever ConvertISBN10ToISBN13 returns for the new
                // value.
                base.SetProperty(ref isbn10, value, "ISBN10");
                if (string.IsNullOrEmpty(isbn13) || this.ISBN13 != ISBN.ConvertISBN10ToISBN13(value))
                {
                    isbn13 = ISBN.ConvertISBN10ToISBN13(value);
                    RaisePropertyChanged("ISBN13");
                }
            }
        }

        [StringLength(20, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        [Display(Name = "ISBN13")]
        public string ISBN13
        {
            get { return isbn13; }
            set
            {
                // This mirrors the ISBN10 setter. The 10-digit field is overwritten directly with
                // the converted value and announced, so setting either ISBN leaves the other one
                // as its conversion.
                base.SetProperty(ref isbn13, value, "ISBN13");
                if (string.IsNullOrEmpty(isbn10) || this.isbn10 != ISBN.ConvertISBN13ToISBN10(value))
                {
                    isbn10 = ISBN.ConvertISBN13ToISBN10(value);
                    RaisePropertyChanged("ISBN10");
                }
            }
        }        

        /// <summary>
        /// The property is named Format but is stored in a column called Binding.
        /// </summary>
        [Column("Binding")]
        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        [Display(Name = "Format")]
        public string Format
        {
            get { return format; }
            set { base.SetProperty(ref format, value, "Format"); }
        }

        public short? Edition
        {
            get { return edition; }
            set { base.SetProperty(ref edition, value, "Edition"); }
        }

        public double? Height
        {
            get { return height; }
            set { base.SetProperty(ref height, value, "Height"); }
        }

        public double? Width
        {
            get { return width; }
            set { base.SetProperty(ref width, value, "Width"); }
        }

        public double? Lenght
        {
            get { return lenght; }
            set { base.SetProperty(ref lenght, value, "Lenght"); }
        }

        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        [Display(Name = "Weight")]
        public string Weight
        {
            get { return weight; }
            set { base.SetProperty(ref weight, value, "Weight"); }
        }

        [StringLength(10, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        [Display(Name = "Price")]
        public string Price
        {
            get { return price; }
            set { base.SetProperty(ref price, value, "Price"); }
        }

        /// <summary>
        /// The link and cover paths are stored as ntext, so they have no length limit here.
        /// </summary>
        [Column(TypeName = "ntext")]
        public string Link
        {
            get { return link; }
            set { base.SetProperty(ref link, value, "Link"); }
        }
        

        [Column(TypeName = "ntext")]
        public string FrontCover
        {
            get { return frontCover; }
            set { base.SetProperty(ref frontCover, value, "FrontCover"); }
        }

        [Column(TypeName = "ntext")]
        public string BackCover
        {
            get { return backCover; }
            set { base.SetProperty(ref backCover, value, "BackCover"); }
        }
        

        public DateTime? DateAdd
        {
            get { return dateAdd; }
            set { base.SetProperty(ref dateAdd, value, "DateAdd"); }
        }

        public DateTime? DateLastAccess
        {
            get { return dateLastAccess; }
            set { base.SetProperty(ref dateLastAccess, value, "DateLastAccess"); }
        }

        public short? Rating
        {
            get { return rating; }
            set { base.SetProperty(ref rating, value, "Rating"); }
        }

        [Column(TypeName = "ntext")]
        [StringLength(30, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        public string LCCN
        {
            get { return lccn; }
            set 
            {
                // Values over 30 characters are cut to their first 30 before storing, so the
                // StringLength(30) rule cannot fail through this setter. For example, a
                // 35-character LCCN keeps characters 0 to 29. A null value passes through
                // unchanged.
                if (value != null)
                {
                    if (value.Length > 30)
                        value = value.Substring(0, 30);
                }
                base.SetProperty(ref lccn, value, "LCCN"); 
            }
        }

        [Column(TypeName = "ntext")]
        [StringLength(30, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        public string LcCall
        {
            get { return lccall; }
            set
            {
                // This uses the same 30-character truncation as LCCN.
                if (value != null)
                {
                    if (value.Length > 30)
                        value = value.Substring(0, 30);
                }
                base.SetProperty(ref lccall, value, "LcCall");
            }
        }

        [StringLength(30, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Resources.Strings))]
        [Column(TypeName = "ntext")]
        public string Dewey
        {
            get { return dewey; }
            set 
            {
                // This uses the same 30-character truncation as LCCN.
                if (value != null)
                {
                    if (value.Length > 30)
                        value = value.Substring(0, 30);
                }
                base.SetProperty(ref dewey, value, "Dewey"); 
            }
        }

        [Column(TypeName = "ntext")]
        public string Custom1
        {
            get { return custom1; }
            set { base.SetProperty(ref custom1, value, "Custom1"); }
        }

        [Column(TypeName = "ntext")]
        public string Custom2
        {
            get { return custom2; }
            set { base.SetProperty(ref custom2, value, "Custom2"); }
        }

        [Column(TypeName = "ntext")]
        public string Custom3
        {
            get { return custom3; }
            set { base.SetProperty(ref custom3, value, "Custom3"); }
        }

        [Column(TypeName = "ntext")]
        public string Custom4
        {
            get { return custom4; }
            set { base.SetProperty(ref custom4, value, "Custom4"); }
        }

        [Column(TypeName = "ntext")]
        public string Custom5
        {
            get { return custom5; }
            set { base.SetProperty(ref custom5, value, "Custom5"); }
        }

        public Guid? DriveIdFrontCover
        {
            get { return driveIdFrontCover; }
            set { base.SetProperty(ref driveIdFrontCover, value, "DriveIdFrontCover"); }
        }

        public Guid? DriveIdBackCover
        {
            get { return driveIdBackCover; }
            set { base.SetProperty(ref driveIdBackCover, value, "DriveIdBackCover"); }
        }

        /// <summary>
        /// The foreign key is DriveIdFrontCover, and the inverse collection on Drive is
        /// BooksFrontCover. The back cover below pairs the same way with BooksBackCover.
        /// </summary>
        [ForeignKey("DriveIdFrontCover")]
        [InverseProperty("BooksFrontCover")]
        public virtual Drive DriveFrontCover
        {
            get { return driveFrontCover; }
            set { base.SetProperty(ref driveFrontCover, value, "DriveFrontCover"); }
        }

        [InverseProperty("BooksBackCover")]
        [ForeignKey("DriveIdBackCover")]
        public virtual Drive DriveBackCover
        {
            get { return driveBackCover; }
            set { base.SetProperty(ref driveBackCover, value, "DriveBackCover"); }
        }

        public virtual BookFull BookFull
        {
            get { return bookFull; }
            set { base.SetProperty(ref bookFull, value, "BookFull"); }
        }

        public virtual ObservableCollection<Genre> Genres { get; set; }

        public virtual Publisher Publisher
        {
            get { return publisher; }
            set { base.SetProperty(ref publisher, value, "Publisher"); }
        }

        public virtual Series Series
        {
            get { return series; }
            set { base.SetProperty(ref series, value, "Series"); }
        }

        public virtual ObservableCollection<BookFile> BookFiles { get; set; }

        public virtual ObservableCollection<Author> Authors { get; set; }

        public virtual ObservableCollection<Tag> Tags { get; set; }


        #region Validation

        /// <summary>
        /// This re-exposes the base error state under [NotMapped] so that the entity mapping does
        /// not try to store it as a column.
        /// </summary>
        [NotMapped]
        public bool HasErrors { get { return base.HasErrors; } }

        #endregion         

        #region IFormattable Members

        /// <summary>
        /// The format and provider are ignored. The result is always the title in single quotes,
        /// for example 'Dune', the same as ToString().
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {

            return String.Format("'{0}'", Title);

        }

        #endregion 

        #region Validations

        /// <summary>
        /// Unlike the ISBN10 setter, this syncs only when CheckISBN10 accepts the value. It assigns
        /// through the ISBN13 property, whose setter then runs its own conversion back to ISBN10.
        /// </summary>
        private void OnISBN10Changed()
        {
            if (ISBN.CheckISBN10(ISBN10))
            {
                if (string.IsNullOrEmpty(ISBN13) || this.ISBN13 != ISBN.ConvertISBN10ToISBN13(ISBN10))
                {
                    ISBN13 = ISBN.ConvertISBN10ToISBN13(ISBN10);
                }
            }
        }
        
        /// <summary>
        /// This is the checksum-gated counterpart for ISBN13. It assigns ISBN10 through its setter
        /// only when CheckISBN13 passes.
        /// </summary>
        private void OnISBN13Changed()
        {
            if (ISBN.CheckISBN13(ISBN13))
            {
                if (string.IsNullOrEmpty(ISBN10) || this.ISBN10 != ISBN.ConvertISBN13ToISBN10(ISBN13))
                {
                    ISBN10 = ISBN.ConvertISBN13ToISBN10(ISBN13);
                }
            }
        }
        

        

        /// <summary>
        /// The signature fits a custom-validation callback. The lower bound, 1753-01-01, is the
        /// earliest date that SQL Server's datetime type accepts. A value of 1700-05-01 fails and
        /// returns a message formatted in the current culture with the value and both bounds. Any
        /// date in range returns Success.
        /// </summary>
        public static System.ComponentModel.DataAnnotations.ValidationResult ValidatePublishDate(DateTime value, ValidationContext context)
        {
            DateTime minDate = new DateTime(1753, 01, 01);
            DateTime maxDate = new DateTime(9999, 12, 31);
            if ((value < minDate) || (value > maxDate))
                return new System.ComponentModel.DataAnnotations.ValidationResult(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.Strings.ValueMustBeBetween, value, minDate, maxDate));
            else
                return System.ComponentModel.DataAnnotations.ValidationResult.Success;
        }

        #endregion 

        /// <summary>
        /// This is a LINQ query evaluated lazily, so every read re-sorts the current files by
        /// BookLocation. It is not a stored snapshot.
        /// </summary>
        public virtual System.Collections.IEnumerable SortedBookFiles
        {
            get { return from bf in BookFiles 
                         orderby bf.BookLocation
                         select bf; }
        }

        /// <summary>
        /// This is transient bookkeeping, kept only in memory and never saved to the table.
        /// </summary>
        [NotMapped]
        public Guid OldBookId { get; set; }

        [NotMapped]
        public int AEMBookId { get; set; }

        [NotMapped]
        public bool IsValid { get; set; }

        /// <summary>
        /// The Image setter raises Image on every assignment, with no equality check.
        /// </summary>
        private byte[] image;
        [NotMapped]
        public byte[] Image
        {
            get { return image; }
            set { image = value; RaisePropertyChanged("Image"); }
        }

        /// <summary>
        /// This is true only when DateAdd falls on today's local date. A null DateAdd gives false.
        /// The empty setter lets two-way bindings write to it without any effect.
        /// </summary>
        [NotMapped]
        public bool IsNew
        {
            get
            {
                if (DateAdd.HasValue)
                {
                    return DateAdd.Value.Date.CompareTo(DateTime.Now.Date) == 0;
                }
                return false;
            }
            set { }
        }

        /// <summary>
        /// A notification is raised only when the value actually changes.
        /// </summary>
        [NotMapped]
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (value != isSelected)
                {
                    isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// The getter returns null when there is no BookFull. The setter creates a BookFull even
        /// when assigning null. The equality test compares array references, so a new array with
        /// identical bytes still counts as a change.
        /// </summary>
        [NotMapped]
        public byte[] Thumb
        {
            get
            {
                if (this.BookFull == null)
                    return null;
                return this.BookFull.Thumb;
            }
            set
            {
                if (this.BookFull == null)
                    this.BookFull = new BookFull();

                if (this.BookFull.Thumb == value)
                    return;
                this.BookFull.Thumb = value;
                RaisePropertyChanged("Thumb");
            }
        }

        [NotMapped]
        public bool IsISBN13Exists
        {
            get { return isISBN13Exists; }
            set
            {
                isISBN13Exists = value;
                RaisePropertyChanged("IsISBN13Exists");
            }
        }

        /// <summary>
        /// This exposes BookId under its own name. RefreshBookView raises it so that bindings on it
        /// re-read without the id changing.
        /// </summary>
        [NotMapped]
        public Guid DummyThumb { get { return this.BookId; } }

        [NotMapped]
        public object NullThumb { get { return null; } }

        [NotMapped]
        public Guid DummyAuthors
        {
            get { return BookId; }
        }

        /// <summary>
        /// Locations are joined with ", " in collection order, not sorted. The result is an empty
        /// string when BookFiles is null or empty. An empty first location leaves the builder
        /// empty, so the next location is appended without a leading separator.
        /// </summary>
        public string GetBookFilesLine()
        {
            StringBuilder s = new StringBuilder();
            if (BookFiles != null)
            {
                foreach (BookFile bf in BookFiles)
                {
                    if (s.Length == 0)
                        s.Append(bf.BookLocation);
                    else
                        s.Append(", " + bf.BookLocation);
                }
            }
            return s.ToString();
        }

        /// <summary>
        /// Only files that have a size are summed. For example, sizes 100, null and 250 give 350.
        /// The result is 0 when there are no files.
        /// </summary>
        public long FilesSize
        {
            get
            {
                long size = 0;
                if (BookFiles.Any())
                {
                    size = BookFiles.Where(bf => bf.Size.HasValue).Sum(bf => bf.Size.Value);
                }               

                return size;
            }
        }

        /// <summary>
        /// The result is the drive letter joined with the stored relative path. It is an empty
        /// string unless both the drive and the path are present.
        /// </summary>
        [NotMapped]
        public string FrontCoverLocation
        {
            get
            {
                if (DriveFrontCover != null && !string.IsNullOrEmpty(FrontCover))
                {
                    return System.IO.Path.Combine(DriveFrontCover.Letter, FrontCover);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// File.Exists returns false for an empty path, so a book with no front cover reports false
        /// instead of throwing.
        /// </summary>
        [NotMapped]
        public bool FrontCoverLocationExist
        {
            get { return System.IO.File.Exists(FrontCoverLocation); }
        }

        /// <summary>
        /// This stores the path relative to the drive. Every occurrence of drive.Letter is removed,
        /// then any leading separators are trimmed. For example, with Letter "E:" the path
        /// "E:\Covers\a.jpg" becomes "\Covers\a.jpg" and then "Covers\a.jpg". Nothing happens when
        /// the drive is null or the path is empty. FrontCoverLocation is announced by hand because
        /// it is derived.
        /// </summary>
        public void SetFrontCoverLocation(Drive drive, string path)
        {
            if (drive != null && !string.IsNullOrEmpty(path))
            {
                this.DriveFrontCover = drive;
                path = path.Replace(drive.Letter, string.Empty);
                this.FrontCover = path.TrimStart(System.IO.Path.DirectorySeparatorChar);
                RaisePropertyChanged("FrontCoverLocation");
            }
        }


        /// <summary>
        /// This mirrors FrontCoverLocation, using the back-cover drive and path.
        /// </summary>
        [NotMapped]
        public string BackCoverLocation
        {
            get
            {
                if (DriveBackCover != null && !string.IsNullOrEmpty(BackCover))
                {
                    return System.IO.Path.Combine(DriveBackCover.Letter, BackCover);
                }
                return string.Empty;
            }
        }

        [NotMapped]
        public bool BackCoverLocationExist
        {
            get { return System.IO.File.Exists(BackCoverLocation); }
        }

        /// <summary>
        /// This mirrors SetFrontCoverLocation: the back cover's drive letter is removed, leading
        /// separators are trimmed, and BackCoverLocation is announced.
        /// </summary>
        public void SetBackCoverLocation(Drive drive, string path)
        {
            if (drive != null && !string.IsNullOrEmpty(path))
            {
                this.DriveBackCover = drive;
                path = path.Replace(drive.Letter, string.Empty);
                this.BackCover = path.TrimStart(System.IO.Path.DirectorySeparatorChar);
                RaisePropertyChanged("BackCoverLocation");
            }
        }

        /// <summary>
        /// The base name is ISBN10 if it has a value, otherwise ISBN13, otherwise Title. Characters
        /// that the platform forbids in file names are then removed. On Windows, for example, a
        /// title of "C#: A/B?" becomes "C# AB".
        /// </summary>
        [NotMapped]
        public string SaveFileName
        {
            get
            {
                string fileName = string.Empty;
                #region DetermineFileName
                if (!string.IsNullOrEmpty(ISBN10))
                {
                    fileName = ISBN10;
                }
                else if (string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(ISBN13))
                    fileName = ISBN13;
                #endregion

                if (string.IsNullOrEmpty(fileName))
                    fileName = Title;
                char[] invchars = System.IO.Path.GetInvalidFileNameChars();
                foreach (char c in invchars)
                {
                    fileName = fileName.Replace(c.ToString(), string.Empty);
                }

                return fileName;
            }
        }

        [NotMapped]
        public string FrontCoverHtml
        {
            get
            {
                if (!string.IsNullOrEmpty(FrontCoverLocation))
                {
                    string location = FrontCoverLocation.Replace(":", "|");

                    string file = string.Format(@"file:///{0}", location);
                    return file;
                }
                return "#";
            }
        }

        /// <summary>
        /// This is the same conversion as FrontCoverHtml, applied to the back cover location.
        /// </summary>
        [NotMapped]
        public string BackCoverHtml
        {
            get
            {
                if (!string.IsNullOrEmpty(BackCoverLocation))
                {
                    string location = BackCoverLocation.Replace(":", "|");

                    string file = string.Format(@"file:///{0}", location);
                    return file;
                }
                return "#";
            }
        }

        /// <summary>
        /// This takes the first min(count, Authors.Count) entries. A name containing a comma is
        /// split, and the part after the first comma is placed first. For example, "Tolkien, J. R.
        /// R." becomes "J. R. R. Tolkien". Any text after a second comma is dropped. A null entry
        /// is skipped but still uses up one of the count slots.
        /// </summary>
        public string AuthorsToString(int count)
        {
            StringBuilder s = new StringBuilder();
            int c = count;
            if (Authors.Count < c)
                c = Authors.Count;
            for (int i = 0; i < c; i++)
            {
                if (Authors.ToArray()[i] != null)
                {
                    string str = Authors.ToArray()[i].Name;
                    string[] authorsArray = str.Split(',');
                    if (s.Length != 0)
                        s.Append(", ");
                    if (authorsArray.Length > 1)
                        s.Append(string.Format("{0} {1}", authorsArray[1].Trim(), authorsArray[0].Trim()));
                    else
                        s.Append(str.Trim());
                }
            }
            return s.ToString();
        }

        /// <summary>
        /// This uses a limit of 100, so in practice it lists all authors of an ordinary book.
        /// </summary>
        [NotMapped]
        public string AuthorsLine { get { return this.AuthorsToString(100); } }

        [NotMapped]
        public string GenresLine
        {
            get { return this.GenresToString(); }
        }

        /// <summary>
        /// Genre names are joined with ", " in collection order. No genres gives an empty string.
        /// </summary>
        public string GenresToString()
        {
            StringBuilder s = new StringBuilder();
            foreach (Genre g in this.Genres)
            {
                s.Append(s.Length == 0 ? g.Name : string.Format(", {0}", g.Name));
            }

            return s.ToString();
        }

        /// <summary>
        /// This walks up the ParentGenre chain, placing each name in front of the path built so
        /// far. For example, "Fantasy" whose parent is "Fiction" yields "Fiction\Fantasy" on
        /// Windows. The chain must end in null, or the recursion never stops.
        /// </summary>
        private void GetFullGenre(Genre genre, ref string genrestring)
        {
            if (genre == null)
                return;
            genrestring = System.IO.Path.Combine(genre.Name, genrestring);
            this.GetFullGenre(genre.ParentGenre, ref genrestring);
        }

        /// <summary>
        /// Only the first genre in the collection is expanded. The result is an empty string when
        /// the book has no genres.
        /// </summary>
        public string GetFullGenrePath()
        {
            string res = string.Empty;

            if (Genres.Any())
            {
                this.GetFullGenre(Genres.FirstOrDefault(), ref res);
            }
            return res;
        }

        /// <summary>
        /// Tag names are joined with ", " in collection order, in the same way as GenresToString.
        /// </summary>
        public string TagsToString()
        {
            StringBuilder s = new StringBuilder();
            foreach (Tag g in this.Tags)
            {
                if (s.Length == 0)
                    s.Append(g.Name);
                else
                    s.Append(string.Format(", {0}", g.Name));
            }

            return s.ToString();
        }

        [NotMapped]
        public string TagsLine
        {
            get { return TagsToString(); }
        }

        /// <summary>
        /// The getter returns an empty string when there is no BookFull. The setter creates a
        /// BookFull first and raises TOC only when the text actually differs.
        /// </summary>
        [NotMapped]
        public string TOC
        {
            get
            {
                if (this.BookFull == null)
                    return string.Empty;
                return this.BookFull.TOC;
            }
            set 
            {
                if (this.BookFull == null)
                    this.BookFull = new BookFull();
                if (this.BookFull.TOC == value)
                    return;
                this.BookFull.TOC = value;
                RaisePropertyChanged("TOC");
            }
        }

        /// <summary>
        /// This follows the same pattern as TOC: an empty string when there is no BookFull, lazy
        /// creation on write, and a notification only on change.
        /// </summary>
        [NotMapped]
        public string Description
        {
            get
            {
                if (this.BookFull == null)
                    return string.Empty;
                return this.BookFull.Description;
            }
            set
            {
                if (this.BookFull == null)
                    this.BookFull = new BookFull();
                if (this.BookFull.Description == value)
                    return;
                this.BookFull.Description = value;
                RaisePropertyChanged("Description");
            }
        }

        /// <summary>
        /// Each stored dimension is divided by 100 and rounded to one decimal place. For example, a
        /// Width of 2150 becomes 21.5. Missing values show as 0, and they are passed to the format
        /// in the order width, height, length.
        /// </summary>
        [NotMapped]
        public string DimensionString
        {
            get
            {
                double l = 0;
                double w = 0;
                double h = 0;
                if (Lenght != null) l = Math.Round((double)Lenght / 100, 1);
                if (Width != null) w = Math.Round((double)Width / 100, 1);
                if (Height != null) h = Math.Round((double)Height / 100, 1);
                return string.Format(Resources.Strings.FormatDimension, w, h, l);
            }
        }

        /// <summary>
        /// Weight is parsed with the current culture and scaled in the same way as the dimensions.
        /// For example, "1234" becomes 12.3. Text that is empty or not a number shows as 0, because
        /// TryParse leaves w at 0 on failure.
        /// </summary>
        [NotMapped]
        public string WeightString
        {
            get
            {
                double w = 0;
                if (!string.IsNullOrEmpty(Weight) && double.TryParse(Weight, out w))
                    w = Math.Round(w / 100, 1);
                return string.Format(Resources.Strings.WeightFormat, w);
            }
        }

        /// <summary>
        /// This raises the computed display properties, which have no setters of their own to
        /// announce them. Call it after changes made outside the observed collections and setters.
        /// </summary>
        public void RefreshBookView()
        {
            RaisePropertyChanged("DummyThumb");
            RaisePropertyChanged("BookId");
            RaisePropertyChanged("AuthorsLine");
            RaisePropertyChanged("DummyAuthors");
            RaisePropertyChanged("Extension");
            RaisePropertyChanged("DimensionString");
            RaisePropertyChanged("WeightString");
            RaisePropertyChanged("GenresLine");
            RaisePropertyChanged("TagsLine");
        }

        /// <summary>
        /// This validates a value against the annotations of the named member, without assigning
        /// it, and returns true when no rule fails.
        /// </summary>
        public bool Validate(object value, string memberName)
        {
            return base.ValidateProperty(value, memberName);
        }
        

        public override string ToString()
        {

            return String.Format("'{0}'", Title);
        }

    }

}
