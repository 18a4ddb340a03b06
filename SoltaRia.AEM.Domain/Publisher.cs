/*
 * Models a publisher as a validatable, change-notifying entity stored in the Publisher table. Each
 * new instance gets a fresh Guid key and a localized placeholder name. It watches its Books
 * collection so that changes to it raise a notice for BooksCount. Attributes supply both
 * validation rules and column types.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using System.Waf.Foundation;
using SoltaRia.AEM.Resources;

namespace SoltaRia.AEM.Domain
{
    [Table("Publisher")]
    public class Publisher : ValidatableModel, IFormattable
    {
        private string name;
        private Guid publisherId;
        private byte[] image;
        private string about;

        /// <summary>
        /// The key is generated here, so every instance has a distinct PublisherId even before it
        /// is saved.
        /// </summary>
        public Publisher()
        {
            PublisherId = Guid.NewGuid();
            Name = Strings.NewPublisher;
            Books = new ObservableCollection<Book>();
            // Only the collection created here is watched; a collection assigned later through
            // Books gets no handler, so its changes raise nothing for BooksCount.
            Books.CollectionChanged += Books_CollectionChanged;
        }

        void Books_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("BooksCount");
        }



        public Guid PublisherId
        {
            get { return publisherId; }
            set { SetProperty(ref  publisherId, value, "PublisherId"); }
        }

        [Required(ErrorMessageResourceType = typeof(Strings), ErrorMessageResourceName = "PublisherMandatory")]
        [StringLength(255, ErrorMessageResourceType = typeof(Strings), ErrorMessageResourceName = "FieldMaxLenght")]
        [Display(Name = "Name")]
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

        [Column(TypeName = "ntext")]
        [MaxLength]
        [Display(Name = "About")]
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
        /// The getter returns PublisherId, not a count; assigning any value discards it and only
        /// raises the same BooksCount notice that Books_CollectionChanged raises.
        /// </summary>
        [NotMapped]
        public object BooksCount
        {
            get { return PublisherId; }
            set { RaisePropertyChanged("BooksCount"); }
        }
        /// <summary>
        /// Raises the Name notice without changing the value, so listeners re-read it.
        /// </summary>
        public void Refresh()
        {
            RaisePropertyChanged("Name");
        }

        /// <summary>
        /// The format argument is ignored; Name is inserted into the localized NameToString pattern
        /// using formatProvider.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return string.Format(formatProvider, Strings.NameToString, Name);
        }
    }
}
