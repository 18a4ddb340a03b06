/*
 * Models a tag linked to books, stored in the Tag table with a Guid key, a required name of up to
 * 255 characters, and an optional image and description. It notifies listeners of BooksCount
 * whenever its Books collection changes. Refresh lets callers re-raise the notices for BooksCount
 * and TagId without altering any value.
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
    [Table("Tag")]
    public class Tag : ValidatableModel, IFormattable
    {
        private string name;
        private Guid tagId;
        private byte[] image;
        private string about;

        public Tag()
        {
            TagId = Guid.NewGuid();
            Name = Strings.NewTag;
            Books = new ObservableCollection<Book>();
            Books.CollectionChanged += Books_CollectionChanged;
        }

        void Books_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("BooksCount");
        }

        public Guid TagId
        {
            get { return tagId; }
            set { SetProperty(ref  tagId, value, "TagId"); }
        }


        /// <summary>
        /// Required and StringLength report failures with localized messages taken from the Strings
        /// resources, named by resource key.
        /// </summary>
        [Display(Name = "Name")]
        [Required(ErrorMessageResourceType = typeof(Strings), ErrorMessageResourceName = "TagMandatory")]
        [StringLength(255, ErrorMessageResourceType = typeof(Strings), ErrorMessageResourceName = "FieldMaxLenght")]
        public string Name
        {
            get { return name; }
            set { SetProperty(ref  name, value, "Name"); }
        }

        [Column(TypeName = "image")]
        [MaxLength]
        public byte[] Image
        {
            get { return image; }
            set { SetProperty(ref  image, value, "Image"); }
        }

        [Display(Name = "About")]
        [MaxLength]
        [Column(TypeName = "ntext")]
        public string About
        {
            get { return about; }
            set { SetProperty(ref  about, value, "About"); }
        }

        public virtual ObservableCollection<Book> Books { get; set; }

        [NotMapped]
        public bool HasErrors
        {
            get { return base.HasErrors; }
        }


        /// <summary>
        /// The getter yields TagId rather than a number; setting any value only raises the
        /// BooksCount notice.
        /// </summary>
        [NotMapped]
        public object BooksCount
        {
            get { return TagId; }
            set { RaisePropertyChanged("BooksCount"); }
        }

        /// <summary>
        /// The format argument is ignored; the result is Name placed into the localized
        /// NameToString pattern.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return string.Format(formatProvider, Strings.NameToString, Name);
        }

        /// <summary>
        /// Raises both notices without changing any field, so bindings re-read BooksCount and
        /// TagId.
        /// </summary>
        public void Refresh()
        {
            RaisePropertyChanged("BooksCount");
            RaisePropertyChanged("TagId");
        }
    }

    
}
