/*
 * Entity for a genre in a tree. ParentGenreId and ParentGenre point up, SubGenre lists the
 * children, and GetChildGenres flattens a genre and all its descendants depth-first. The
 * constructor assigns a new Guid, a default name from resources and empty collections. It also
 * hooks the Books collection so that any change calls Refresh. Refresh raises change notifications
 * for BooksCount, GenreId and Name without changing their values, so bindings on them read again.
 * IsExpanded is display state that is not stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Waf.Foundation;
using SoltaRia.AEM.Resources;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;

namespace SoltaRia.AEM.Domain
{
    [Table("Genre")]
    public class Genre : ValidatableModel, IFormattable
    {

        #region Fields

        private string name;

        private Guid genreId;

        private byte[] image;

        private string about;

        private bool isExpanded;

        private Guid? parentGenreId;

        private Genre parentGenre;


        #endregion

        #region Constructors
        public Genre()
        {
            GenreId = Guid.NewGuid();
            // Gives a new genre a non-empty name, so the Required rule on Name holds from the
            // start.
            this.Name = Strings.NewGenre;
            this.SubGenre = new ObservableCollection<Genre>();
            this.Books = new ObservableCollection<Book>();

            // Only this first collection is hooked; a collection assigned later through the Books
            // setter triggers no Refresh.
            Books.CollectionChanged += Books_CollectionChanged;
        }
        #endregion
        #region Events

        void Genre_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ParentGenre")
            {
            }
        }
        void Books_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.Refresh();
        }
        #endregion
        #region Properties

        public Guid GenreId
        {
            get
            {
                return genreId;
            }
            set
            {
                SetProperty(ref genreId, value);
            }
        }
        /// <summary>
        /// Required and at most 255 characters, with messages from the Strings resources.
        /// </summary>
        [Display(Name = "Name")]
        [Required(ErrorMessageResourceName = "GenreMandatory", ErrorMessageResourceType = typeof(Strings))]
        [StringLength(255, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Strings))]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                SetProperty(ref name, value);
            }
        }
        [Column(TypeName = "image")]
        [MaxLength]
        public byte[] Image
        {
            get
            {
                return image;
            }
            set
            {
                SetProperty(ref image, value);
            }
        }

        [Display(Name = "About")]
        [Column(TypeName = "ntext")]
        [MaxLength]
        public string About
        {
            get
            {
                return about;
            }
            set
            {
                SetProperty(ref about, value);
            }
        }

        [NotMapped]
        public new bool HasErrors
        {
            get
            {
                return base.HasErrors;
            }
        }
        #endregion

        #region Navigation Properties

        public Guid? ParentGenreId
        {
            get { return parentGenreId; }
            set { SetProperty(ref parentGenreId, value); }
        }

        /// <summary>
        /// Children are the genres whose ParentGenreId equals this GenreId; a null ParentGenreId
        /// marks a top-level genre.
        /// </summary>
        [InverseProperty("ParentGenre")]
        [ForeignKey("ParentGenreId")]
        public virtual ObservableCollection<Genre> SubGenre { get; set; }

        [InverseProperty("SubGenre")]
        public virtual Genre ParentGenre
        {
            get
            {
                return this.parentGenre;
            }
            set
            {
                this.SetProperty(ref parentGenre, value);
                // Raises the Refresh notifications after the parent changes, in addition to
                // SetProperty's own ParentGenre notification.
                this.Refresh();
            }
        }

        public virtual ObservableCollection<Book> Books { get; set; }
        #endregion

        #region Implemented functions of interfaces

        public string ToString(string format, IFormatProvider formatProvider)
        {
            return string.Format(formatProvider, Strings.NameToString, Name);
        }
        #endregion

        #region Methods
     

        /// <summary>
        /// The list starts with this genre itself, then its descendants in pre-order. With A having
        /// children B and D, and B having child C, the result is A, B, C, D. The parent links must
        /// form a tree, because a cycle would make the recursion never end.
        /// </summary>
        public List<Genre> GetChildGenres()
        {
            List<Genre> listSubGenres = new List<Genre>();
            this.GetSubNodes(this, listSubGenres);
            return listSubGenres;
        }


        private void GetSubNodes(Genre genre, List<Genre> listSubGenres)
        {
            listSubGenres.Add(genre);
            foreach (var item in genre.SubGenre)
            {
                GetSubNodes(item, listSubGenres);
            }
        }
        #endregion

        #region NotMap Property

        [NotMapped]
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                // Notifies only on an actual change, so setting the same value raises nothing.
                if (value != isExpanded)
                {
                    isExpanded = value;
                    RaisePropertyChanged("IsExpanded");
                }
            }
        }
        [NotMapped]
        public Object BooksCount
        {
            // Returns the genre's id rather than a number, and the setter ignores assignments;
            // Refresh re-raises it when books change.
            get { return this.GenreId; }
            set
            {
            }
        }
        #endregion

        public void Refresh()
        {
            base.RaisePropertyChanged("BooksCount");
            base.RaisePropertyChanged("GenreId");
            base.RaisePropertyChanged("Name");
        }
    }
}
