/*
 * Entity for one stored file of a book, mapped to the BookFile table. It holds a path relative to
 * its drive, plus the file's size, MD5 hash and the ids of its drive and book. SetPath strips the
 * drive letter from an absolute path, so only the relative part is stored. BookLocation rebuilds
 * the full path by joining the Drive navigation property's Letter with that relative Path. The
 * unmapped file name, extension, existence, access and write times and file URL all derive from
 * BookLocation, so they return empty or placeholder values when Drive is not loaded or Path is
 * empty.
 */
using System;
using System.Waf.Foundation;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.ComponentModel.DataAnnotations.Schema;
using SoltaRia.AEM.Resources;

namespace SoltaRia.AEM.Domain
{
    [Table("BookFile")]
    public class BookFile: ValidatableModel, IFormattable
    {
        #region Fields

        /// <summary>
        /// Primary key; the constructor fills it with a new Guid, so every instance has an id
        /// before it is saved.
        /// </summary>
        private Guid fileId;

        private string path;

        private Int64? size;

        private Guid driveId;

        private Guid bookId;

        private string md5;
        #endregion

        #region Ctors
        public BookFile()
        {
            BookFileId = Guid.NewGuid();
        }
        #endregion
        #region Properties

        public Guid BookFileId
        {
            get { return fileId; }
            set { SetProperty(ref fileId, value); }
        }

        /// <summary>
        /// Stored as an ntext column, so the path length is not held to a fixed nvarchar size.
        /// </summary>
        [Column(TypeName="ntext")]
        public string Path
        {
            get { return path; }
            // Private, so callers change the path only through SetPath, which normalizes it.
            private set
            {
                SetProperty(ref path, value);
            }
        }

        /// <summary>
        /// Drive must be assigned and have a non-empty Letter, and newpath must not be null,
        /// because String.Replace throws on a null receiver or a null or empty search string. Every
        /// occurrence of the letter is removed, not only a leading one. With Letter "E:",
        /// "E:\Books\a.pdf" becomes "\Books\a.pdf", and TrimStart then leaves "Books\a.pdf".
        /// </summary>
        public void SetPath(string newpath)
        {
            newpath = newpath.Replace(Drive.Letter, string.Empty);
            this.Path = newpath.TrimStart(System.IO.Path.DirectorySeparatorChar);
            // BookLocation is computed from Path, so bound views are told it changed too;
            // SetProperty raised only Path.
            base.RaisePropertyChanged("BookLocation");
        }

        public Int64? Size
        {
            get { return size; }
            set { SetProperty(ref size, value); }
        }

        /// <summary>
        /// Capped at 32 characters, the length of an MD5 hash written as hexadecimal.
        /// </summary>
        [StringLength(32, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Strings))]
        [Display(Name = "MD5")]
        public string MD5
        {
            get { return md5; }
            set { SetProperty(ref md5, value); }
        }

        public Guid DriveId
        {
            get { return driveId; }
            set { SetProperty(ref driveId, value); }
        }

        public Guid BookId
        {
            get { return bookId; }
            set { SetProperty(ref bookId, value); }
        }

        /// <summary>
        /// Hides the base HasErrors so that it can carry NotMapped, which keeps Entity Framework
        /// from treating it as a column.
        /// </summary>
        [NotMapped]
        public new bool HasErrors
        {
            get
            {
                return base.HasErrors;
            }
        }
        #endregion

        #region Navigation

        /// <summary>
        /// Required by the context's mapping: each BookFile must have a Drive and a Book.
        /// </summary>
        public virtual Drive Drive { get; set; }
        public virtual Book Book { get; set; }
      
        #endregion

        /// <summary>
        /// Ignores both arguments and returns the relative Path, not the full location.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return this.Path;
        }
        #region Not Mapped

        [NotMapped]
        public string BookLocation
        {
            get
            {
                // All three parts are needed. With Letter "E:\" and Path "Books\a.pdf",
                // Path.Combine gives "E:\Books\a.pdf".
                if ((this.Drive != null) && !string.IsNullOrEmpty(Path) && !string.IsNullOrEmpty(this.Drive.Letter))
                {
                    return System.IO.Path.Combine(this.Drive.Letter, Path);
                }
                else
                {
                    return string.Empty;
                }

            }
            // Assignments are discarded; the value is always derived.
            set
            {

            }
        }

        [NotMapped]
        public string BookLocationLastAccess
        {
            get {
                // Also gives "-" when BookLocation is empty, because File.Exists returns false for
                // an empty path.
                if (!BookLocationExist) return "-";
                var v = File.GetLastAccessTime(BookLocation);
                // Formatted with the current culture's short date and short time patterns.
                return string.Format("{0} {1}", v.ToShortDateString(), v.ToShortTimeString());
            }
        }

        [NotMapped]
        public string BookLocationLastWrite
        {
            get
            {
                if (!BookLocationExist) return "-";
                var v = File.GetLastWriteTime(BookLocation);
                return string.Format("{0} {1}", v.ToShortDateString(), v.ToShortTimeString());
            }
        }

        [NotMapped]
        public string DriveName
        {
            get
            {
                if (this.Drive == null) return string.Empty;
                return this.Drive.DriveName;
            }
        }

        [NotMapped]
        public string DriveImage
        {
            get
            {
                if (this.Drive != null)
                    return this.Drive.Type;
                return string.Empty;
            }
        }

        [NotMapped]
        public string Extension
        {
            get { return System.IO.Path.GetExtension(BookLocation); }
        }

        [NotMapped]
        public string FileName
        {
            get { return System.IO.Path.GetFileName(BookLocation); }
        }

        [NotMapped]
        public Boolean BookLocationExist
        {
            get { return File.Exists(BookLocation); }
        }

        [NotMapped]
        public string BookLocationHtml
        {
            get
            {
                if (!string.IsNullOrEmpty(BookLocation))
                {
                    string newstr = BookLocation.Replace(":", "|");
                    return string.Format("file:///{0}", newstr);
                }
                return "#";
            }
        }
        #endregion
    }
}
