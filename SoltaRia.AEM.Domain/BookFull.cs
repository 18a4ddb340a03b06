/*
 * Holds the bulky per-book data: a thumbnail, a table of contents and a description.
 * BookLibraryEntities maps it onto the same Book table as the Book entity, with BookId as the
 * shared key and a required one-to-one link in which Book is the principal. Loading a Book
 * therefore need not pull these large columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Waf.Foundation;

namespace SoltaRia.AEM.Domain
{
    [Table("Book")]
    public class BookFull:ValidatableModel, IFormattable
    {
        #region Fields

        /// <summary>
        /// Key shared with the Book row of the same table; it is not generated here, so it must
        /// match the owning Book's id.
        /// </summary>
        private Guid bookId;

        private byte[] thumb;

        private string toc;

        private string description;

        private Book book;
        #endregion

        public Guid BookId
        {
            get { return bookId; }
            set
            {
                SetProperty(ref bookId, value);
            }
        }

        /// <summary>
        /// image column; MaxLength without a number removes the length limit.
        /// </summary>
        [Column(TypeName = "image"), MaxLength]
        public byte[] Thumb
        {
            get { return thumb; }
            set
            {
                SetProperty(ref thumb, value);
               
            }
        }

        /// <summary>
        /// Like Description, stored as unbounded ntext.
        /// </summary>
        [Column(TypeName = "ntext"), MaxLength]
        public string TOC
        {
            get { return toc; }
            set { SetProperty(ref toc, value);  }
        }

        [Column(TypeName = "ntext"), MaxLength]
        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }

        public virtual Book Book
        {
            get { return book; }
            set { SetProperty(ref book, value); }
        }

        [NotMapped]
        public new bool HasErrors
        {
            get
            {
                return base.HasErrors;
            }
        }

        /// <summary>
        /// Ignores both arguments and returns BookId in the default Guid format.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return BookId.ToString();
        }
    }
}
