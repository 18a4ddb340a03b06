/*
 * Unit tests for the catalogue entities other than Book: authors, genres, publishers, series,
 * tags, drives, book files, logical drives and the search-result BaseBookInfo. They check derived
 * display strings, change notifications and the resource messages for required names, all in
 * memory. Only the file-time test touches the disk, through a temporary file. Raised and
 * RequiredMessage are shared helpers, and BookTests also uses Raised.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using SoltaRia.AEM.Domain;
using SoltaRia.AEM.Resources;
using Xunit;

namespace AEM.Tests
{
    public class EntityTests
    {
        /// <summary>
        /// The handler fills the returned list as events fire, so callers take the list before
        /// making changes and read it afterwards. The handler is never removed, so it lives as long
        /// as the model.
        /// </summary>
        internal static List<string> Raised(INotifyPropertyChanged model)
        {
            var names = new List<string>();
            model.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            return names;
        }

        static string RequiredMessage(object entity)
        {
            var result = new List<ValidationResult>();
            // Validates an empty Name against the entity's attributes. Single throws unless
            // exactly one error comes back, so the test also proves that only one rule fails.
            Validator.TryValidateProperty(string.Empty, new ValidationContext(entity) { MemberName = "Name" }, result);
            return result.Single().ErrorMessage;
        }

        [Fact]
        public void CatalogueEntitiesNameAndNotify()
        {
            // Only the first two comma-separated parts are swapped, so the suffix Jr is dropped. A
            // name without a comma is returned as it is, trailing space included, and a null
            // author gives an empty string. ToString with no format gives the stored name.
            var author = new Author { Name = "Doe, John, Jr" };
            Assert.Equal("John Doe", author.NameReversed);
            Assert.Equal("Roe ", Author.ViseVersa("Roe "));
            Assert.Equal(string.Empty, Author.ViseVersa((Author)null));
            Assert.Equal("Doe, John, Jr", author.ToString(null, null));

            var root = new Genre { Name = "Root" };
            var child = new Genre { Name = "Child", ParentGenre = root };
            var grandchild = new Genre { Name = "Grandchild", ParentGenre = child };
            var other = new Genre { Name = "Other", ParentGenre = root };
            // Sub-genres are linked by hand in both directions. GetChildGenres returns the genre
            // itself and then its descendants depth first, so the grandchild comes before the
            // root's second child.
            root.SubGenre.Add(child);
            child.SubGenre.Add(grandchild);
            root.SubGenre.Add(other);
            Assert.Equal(new[] { root, child, grandchild, other }, root.GetChildGenres());

            foreach (var entity in new INotifyPropertyChanged[] { new Author(), new Publisher(), new Series(), new Tag(), new Genre() })
            {
                var raised = Raised(entity);
                ((dynamic)entity).Books.Add(new Book());
                Assert.Contains("BooksCount", raised);
            }

            // An unnamed tag shows the resource's new-tag text.
            Assert.Equal(Strings.NewTag, new Tag().ToString(null, null));
            Assert.Equal(Strings.TagMandatory, RequiredMessage(new Tag()));
            Assert.Equal(Strings.AuthorMandatory, RequiredMessage(new Author()));
            Assert.Equal(Strings.PublisherMandatory, RequiredMessage(new Publisher()));
            Assert.Equal(Strings.SeriesMandatory, RequiredMessage(new Series()));
            Assert.Equal(Strings.GenreMandatory, RequiredMessage(new Genre()));
        }

        [Fact]
        public void DriveAndBookFileKeepPathsRelative()
        {
            var drive = new Drive { Name = "Books", Serial = "123" };
            var raised = Raised(drive);
            // DriveLetter drops all of the letter's slashes, while DriveName trims only the outer
            // ones: /media/books/ gives mediabooks and media/books.
            drive.Letter = "/media/books/";
            Assert.Contains("DriveLetter", raised);
            Assert.Equal("mediabooks", drive.DriveLetter);
            Assert.Equal("Books (media/books), Serial: 123", drive.DriveName);

            var file = new BookFile { Drive = drive };
            var fileRaised = Raised(file);
            // SetPath stores the path relative to the drive's letter and raises BookLocation, and
            // the location, extension and file name are derived back from it. The file does not
            // exist, so both time strings are '-'.
            file.SetPath("/media/books/shelf/a.pdf");
            Assert.Equal("shelf/a.pdf", file.Path);
            Assert.Contains("BookLocation", fileRaised);
            Assert.Equal("/media/books/shelf/a.pdf", file.BookLocation);
            Assert.Equal(".pdf", file.Extension);
            Assert.Equal("a.pdf", file.FileName);
            Assert.Equal("file:////media/books/shelf/a.pdf", file.BookLocationHtml);
            Assert.Equal("-", file.BookLocationLastAccess);
            Assert.Equal("-", file.BookLocationLastWrite);
            Assert.Equal(drive.DriveName, file.DriveName);
            // With no drive and no path, the link is '#' and the drive name is empty.
            Assert.Equal("#", new BookFile().BookLocationHtml);
            Assert.Equal(string.Empty, new BookFile().DriveName);
        }

        [Fact]
        public void BookFileReadsItsFileTimes()
        {
            // GetTempFileName creates the file, so the relative path points at a real file whose
            // times can be read. The file is deleted at the end.
            var path = System.IO.Path.GetTempFileName();
            var file = new BookFile { Drive = new Drive { Letter = System.IO.Path.GetDirectoryName(path) + "/" } };
            file.SetPath(path);
            Assert.True(file.BookLocationExist);
            Assert.NotEqual("-", file.BookLocationLastWrite);
            System.IO.File.Delete(path);
        }

        [Fact]
        public void LogicalDrivesSortAndShow()
        {
            var drives = new List<LogicalDrive> { new LogicalDrive { Letter = "e:" }, new LogicalDrive { Letter = "C:", Label = "System" } };
            // C: sorts before e:, the label appears in brackets only when one is set, and any
            // drive sorts before null.
            drives.Sort();
            Assert.Equal("C: [System]", drives[0].ToString());
            Assert.Equal("e:", drives[1].ToString());
            Assert.Equal(-1, drives[0].CompareTo(null));
        }

        [Fact]
        public void BaseBookInfoJoinsAuthorsAndNamesItsCover()
        {
            var info = new BaseBookInfo();
            var raised = Raised(info);
            info.Authors.Add(new BaseAuthorInfo("Doe, John"));
            // In AllAuthors a null author is skipped, and names are trimmed and turned round.
            info.Authors.Add(null);
            info.Authors.Add(new BaseAuthorInfo(" Roe "));
            info.Title = "T";
            Assert.Equal("John Doe, Roe", info.AllAuthors);
            Assert.Contains("Title", raised);
            // The saving name falls back to 'cover', then uses ISBN10 once it is set. Once ISBN13
            // is set it takes ISBN10's place, with the slash removed.
            Assert.Equal("cover", info.GetSavingName());
            info.ISBN10 = "0306406152";
            Assert.Equal("0306406152", info.GetSavingName());
            info.ISBN13 = "978/0306406157";
            Assert.Equal("9780306406157", info.GetSavingName());
            // Setting a null title stores an empty string.
            info.Title = null;
            Assert.Equal(string.Empty, info.Title);
        }
    }
}
