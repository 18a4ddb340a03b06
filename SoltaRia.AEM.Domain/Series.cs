/*
 * Models a book series with the same shape as the publisher entity: a Guid key made at
 * construction, a localized default name, an optional picture and description, and a Books
 * collection whose changes raise a BooksCount notice. Validation comes from the data-annotation
 * attributes through ValidatableModel.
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
    [Table("Series")]
    public class Series : ValidatableModel, IFormattable
    {
        private string name;
        private Guid seriesId;
        private byte[] image;
        private string about;

        public Series()
        {
            SeriesId = Guid.NewGuid();
            Name = Strings.NewSeries;
            Books = new ObservableCollection<Book>();
            // A collection assigned to Books later is not watched, since the handler is attached
            // only here.
            Books.CollectionChanged += Books_CollectionChanged;
        }
        void Books_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("BooksCount");
        }

        public Guid SeriesId
        {
            get { return seriesId; }
            set { SetProperty(ref  seriesId, value, "SeriesId"); }
        }


        [Display(Name = "Name")]
        [Required(ErrorMessageResourceType = typeof(Strings), ErrorMessageResourceName = "SeriesMandatory")]
        [StringLength(255, ErrorMessageResourceType = typeof(Strings), ErrorMessageResourceName = "FieldMaxLenght")]
        public string Name
        {
            get { return name; }
            set { SetProperty(ref  name, value, "Name"); }
        }


        /// <summary>
        /// MaxLength with no size, together with the SQL Server image and ntext column types, lets
        /// Image and About hold values of any length.
        /// </summary>
        [Column(TypeName = "image")]
        [MaxLength]
        public byte[] Image
        {
            get { return image; }
            set { SetProperty(ref  image, value, "Image"); }
        }

        [MaxLength]
        [Display(Name = "About")]
        [Column(TypeName = "ntext")]
        public string About
        {
            get { return about; }
            set { SetProperty(ref  about, value, "About"); }
        }

        public virtual ObservableCollection<Book> Books { get; set; }

        /// <summary>
        /// NotMapped keeps the base HasErrors flag out of the Series table while still exposing it
        /// on this type.
        /// </summary>
        [NotMapped]
        public bool HasErrors
        {
            get { return base.HasErrors; }
        }

        /// <summary>
        /// Returns SeriesId, not a count; the setter ignores its value and only re-raises the
        /// change notice.
        /// </summary>
        [NotMapped]
        public object BooksCount
        {
            get { return SeriesId; }
            set { RaisePropertyChanged("BooksCount"); }
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            return string.Format(formatProvider, Strings.NameToString, Name);
        }
    }
}
