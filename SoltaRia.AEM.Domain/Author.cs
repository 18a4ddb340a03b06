/*
 * Defines the Author entity stored in the Author table, with Entity Framework annotations for
 * column types and validation messages taken from the Strings resources. Property setters go
 * through SetProperty, which is inherited through ValidatableModel. The constructor wires up the
 * Books navigation collection so that any change to it raises a BooksCount notification, and
 * Refresh raises the same notification on demand. The static ViseVersa helpers turn a
 * comma-separated 'Last, First' name into 'First Last'.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Waf.Foundation;
using SoltaRia.AEM.Resources;

namespace SoltaRia.AEM.Domain
{
    [Table("Author")]
    public class Author : ValidatableModel, IFormattable
    {
        /// <summary>
        /// A new author gets a fresh Guid key before it is ever saved, the default name from the
        /// resources, and an empty Books collection whose change handler is attached here.
        /// </summary>
        public Author()
        {
            AuthorId = Guid.NewGuid();
            Name = Strings.NewAuthor;
            Books = new ObservableCollection<Book>();
            Books.CollectionChanged += Books_CollectionChanged;
        }

        /// <summary>
        /// Runs for every kind of change to Books, such as an add, a remove or a clear.
        /// </summary>
        private void Books_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("BooksCount");
        }

        #region Model

        private Guid authorId;

        /// <summary>AuthorId.</summary>
        public Guid AuthorId
        {
            get { return authorId; }
            set { SetProperty(ref authorId, value, "AuthorId"); }
        }

        private string name;

        [StringLength(255, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Strings))]
        [Display(Name = "Name")]
        [Required(ErrorMessageResourceName = "AuthorMandatory", ErrorMessageResourceType = typeof(Strings))]
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value, "Name"); }
        }

        private byte[] image;

        /// <summary>Portrait.</summary>
        [Column(TypeName = "image")]
        [MaxLength]
        public byte[] Image
        {
            get { return image; }
            set { SetProperty(ref image, value, "Image"); }
        }

        private string about;

        /// <summary>About.</summary>
        [Column(TypeName = "ntext")]
        [MaxLength]
        [Display(Name = "About")]
        public string About
        {
            get { return about; }
            set { SetProperty(ref about, value, "About"); }
        }

        /// <summary>
        /// [NotMapped] keeps Entity Framework from treating this pass-through of the base HasErrors
        /// as a column.
        /// </summary>
        [NotMapped]
        public bool HasErrors
        {
            get { return base.HasErrors; }
        }

        /// <summary>
        /// Splits the name on commas and swaps the first two trimmed parts, so 'Doe, Jane' gives
        /// 'Jane Doe'. A name without a comma comes back unchanged, and a null author or an empty
        /// name gives an empty string.
        /// </summary>
        public static string ViseVersa(Author author)
        {
            if (author == null) return string.Empty;
            if (string.IsNullOrEmpty(author.Name)) return string.Empty;

            string[] authorFnLn = author.Name.Split(new[] { ',' });

            return authorFnLn.Length > 1 ? string.Format("{0} {1}", authorFnLn[1].Trim(), authorFnLn[0].Trim()) : author.Name;
        }

        /// <summary>
        /// Follows the same rule for a bare string. Parts after the second one are not used, so 'A,
        /// B, C' gives 'B A'.
        /// </summary>
        public static string ViseVersa(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                string[] authorFnLn = name.Split(new[] { ',' });
                return authorFnLn.Length > 1 ? string.Format("{0} {1}", authorFnLn[1].Trim(), authorFnLn[0].Trim()) : name;
            }
            return string.Empty;
        }

        [NotMapped]
        public string NameReversed
        {
            get
            {
                return ViseVersa(Name);
            }
        }

        [NotMapped]
        public object BooksCount
        {
            get { return AuthorId; }
            set
            {
                RaisePropertyChanged("BooksCount");
            }
        }

        /// <summary>
        /// Raises change notifications for BooksCount and AuthorId without altering any value.
        /// </summary>
        public void Refresh()
        {
            RaisePropertyChanged("BooksCount");
            RaisePropertyChanged("AuthorId");
        }

        #endregion

        #region Navigation

        public virtual ObservableCollection<Book> Books { get; set; }

        #endregion

        #region IFormattable Members

        /// <summary>
        /// The format argument is not read. Strings.NameToString serves as the composite format,
        /// with Name as its argument.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return string.Format(formatProvider,
               Strings.NameToString
              , Name);
        }

        #endregion
    }
}
