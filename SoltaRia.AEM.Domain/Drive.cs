/*
 * Entity for a storage drive, described by a serial, name, letter and type. It links to book files
 * and to books through two cover collections. Letter is stored as given and may include a
 * directory separator; DriveLetter and DriveName present it without one. The constructor
 * subscribes the drive to its own PropertyChanged event, so a change to Letter also notifies
 * DriveLetter. ChildItems is unmapped and holds directory items for display.
 */
using System;
using System.Waf.Foundation;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.ObjectModel;
using SoltaRia.AEM.Resources;

namespace SoltaRia.AEM.Domain
{
    [Table("Drive")]
    public class Drive : ValidatableModel, IFormattable
    {

        #region Fields

        private Guid driveId;

        private string serial;

        private string name;

        private string letter;

        private string type;
        #endregion
        #region Ctors

        public Drive()
        {
            // Every new drive gets a fresh key before it is saved.
            DriveId = Guid.NewGuid();
            // Needed because DriveLetter has no setter of its own to raise its notification.
            PropertyChanged += Drive_PropertyChanged;
        }
        #endregion

        #region Events

        void Drive_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Matches the literal property name, so renaming Letter silently breaks this link.
            if (e.PropertyName == "Letter")
            {
                base.RaisePropertyChanged("DriveLetter");
            }
        }
        #endregion

        #region Properties

        public Guid DriveId
        {
            get { return driveId; }
            set { SetProperty(ref driveId, value); }
        }

        /// <summary>
        /// All four string fields share the same 100-character limit and resource error message.
        /// </summary>
        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Strings))]
        [Display(Name = "Serial")]
        public string Serial
        {
            get { return serial; }
            set { SetProperty(ref serial, value); }
        }

        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Strings))]
        [Display(Name = "Name")]
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Strings))]
        [Display(Name = "Letter")]
        public string Letter
        {
            get { return letter; }
            set { SetProperty(ref letter, value); }
        }

        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Strings))]
        [Display(Name = "Type")]
        public string Type
        {
            get { return type; }
            set { SetProperty(ref type, value); }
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

        public virtual ObservableCollection<Book> BooksBackCover { get; set; }
        public virtual ObservableCollection<Book> BooksFrontCover { get; set; }
        public virtual ObservableCollection<BookFile> BookFiles { get; set; }

        #endregion


        /// <summary>
        /// Ignores format and fills the resource pattern Strings.NameToString with Name.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return string.Format(formatProvider, Strings.NameToString, Name);
        }

        [NotMapped]
        public string DriveLetter
        {
            get
            {
                // Removes every separator, so "E:\" becomes "E:"; a null or empty Letter is
                // returned unchanged.
                return !string.IsNullOrEmpty(this.Letter) ? this.Letter.Replace(Path.DirectorySeparatorChar.ToString(), string.Empty) : this.Letter;
            }
        }

        [NotMapped]
        public string DriveName { get { return string.Format("{1} ({0}), Serial: {2}", this.Letter.Trim(Path.DirectorySeparatorChar), Name, Serial); } }

        [NotMapped]
        public ObservableCollection<ILocationDirectory> ChildItems { get; set; }
        
    }
}
