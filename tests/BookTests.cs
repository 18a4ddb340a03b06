/*
 * Unit tests for the Book entity, run with no database. They check how setting one property
 * updates the properties derived from it and raises change notifications, how the resource strings
 * feed formatted and validation messages, and where values are cut short or given defaults.
 * PropertyChanged names are collected in the live list that EntityTests.Raised returns, so each
 * notification is asserted only after the setter that should raise it has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using SoltaRia.AEM.Domain;
using SoltaRia.AEM.Resources;
using Xunit;

namespace AEM.Tests
{
    public class BookTests
    {
        [Fact]
        public void BookKeepsItsPartsInStep()
        {
            var book = new Book();
            // A fresh book starts with the resource's new-book title, counts as new, has an empty
            // table of contents and has no BookFull part yet.
            Assert.Equal(Strings.NewBook, book.Title);
            Assert.True(book.IsNew);
            Assert.Equal(string.Empty, book.TOC);
            Assert.Null(book.BookFull);

            // Subscribing after construction keeps the default values out of the collected names.
            var raised = EntityTests.Raised(book);
            // Setting one ISBN fills in the other. 0306406152 becomes 978 + 030640615 with the new
            // check digit 7. In the other direction, 9781558608320 gives a ten-digit check value
            // of 10, which is written as X.
            book.ISBN10 = "0306406152";
            Assert.Equal("9780306406157", book.ISBN13);
            book.ISBN13 = "9781558608320";
            Assert.Equal("155860832X", book.ISBN10);
            Assert.Contains("ISBN13", raised);
            Assert.Contains("ISBN10", raised);
            // Once an ISBN is set, the save name follows the ISBN-10 rather than the title.
            Assert.Equal("155860832X", book.SaveFileName);

            // 'Doe, John' is shown as 'John Doe', and the trailing space of 'Roe ' is dropped in
            // the joined line.
            book.Authors.Add(new Author { Name = "Doe, John" });
            book.Authors.Add(new Author { Name = "Roe " });
            Assert.Equal("John Doe, Roe", book.AuthorsLine);
            Assert.Contains("AuthorsLine", raised);

            var root = new Genre { Name = "Programming" };
            var child = new Genre { Name = "C#", ParentGenre = root };
            // The child genre is added before its root, yet the path runs from root to child,
            // while GenresLine keeps the order in which the genres were added.
            book.Genres.Add(child);
            book.Genres.Add(root);
            Assert.Equal(Path.Combine("Programming", "C#"), book.GetFullGenrePath());
            Assert.Equal("C#, Programming", book.GenresLine);
            book.Tags.Add(new Tag { Name = "a" });
            book.Tags.Add(new Tag { Name = "b" });
            Assert.Equal("a, b", book.TagsLine);

            // Setting TOC, Description and Thumb creates the BookFull part and stores the values
            // there.
            book.TOC = "contents";
            book.Description = "about";
            book.Thumb = new byte[] { 1 };
            Assert.Equal("contents", book.BookFull.TOC);
            Assert.Equal("about", book.BookFull.Description);
            Assert.Equal(new byte[] { 1 }, book.BookFull.Thumb);
            Assert.Contains("TOC", raised);

            var drive = new Drive { Letter = "/media/books/" };
            book.SetFrontCoverLocation(drive, "/media/books/covers/a.jpg");
            Assert.Equal("covers/a.jpg", book.FrontCover);
            Assert.Equal("/media/books/covers/a.jpg", book.FrontCoverLocation);
            Assert.Equal("file:////media/books/covers/a.jpg", book.FrontCoverHtml);
            Assert.False(book.FrontCoverLocationExist);
            book.SetBackCoverLocation(drive, "/media/books/covers/b.jpg");
            Assert.Equal("file:////media/books/covers/b.jpg", book.BackCoverHtml);
            Assert.Contains("FrontCoverLocation", raised);

            // A file with no size set adds nothing: 10 + 5 + 0 gives 15.
            book.BookFiles.Add(new BookFile { Size = 10 });
            book.BookFiles.Add(new BookFile { Size = 5 });
            book.BookFiles.Add(new BookFile());
            Assert.Equal(15, book.FilesSize);
            Assert.Contains("SortedBookFiles", raised);
        }

        [Fact]
        public void BookEdgeCases()
        {
            // The expected strings show width and height divided by 100 and rounded to one
            // decimal: 1234 gives 12.3 and 950 gives 9.5. An unset depth is shown as 0, and the
            // weight text 850 becomes 8.5.
            var book = new Book { Width = 1234, Height = 950, Weight = "850" };
            Assert.Equal(string.Format(Strings.FormatDimension, 12.3, 9.5, 0), book.DimensionString);
            Assert.Equal(string.Format(Strings.WeightFormat, 8.5), book.WeightString);
            // Weight is text, and a weight that is not a number is shown as 0.
            book.Weight = "heavy";
            Assert.Equal(string.Format(Strings.WeightFormat, 0), book.WeightString);

            // Both values are cut to 30 characters when assigned, from 35 and from 31.
            book.LCCN = new string('a', 35);
            book.LcCall = new string('b', 31);
            book.Dewey = "005.133";
            Assert.Equal(30, book.LCCN.Length);
            Assert.Equal(30, book.LcCall.Length);
            Assert.Equal("005.133", book.Dewey);

            // The slash is removed from the title to make the save file name. With no cover set
            // the HTML link is '#', and with no genres the path is empty.
            book.Title = "C#/Intro";
            Assert.Equal("C#Intro", book.SaveFileName);
            Assert.Equal("#", book.FrontCoverHtml);
            Assert.Equal(string.Empty, book.GetFullGenrePath());
            // Without a drive, the cover path is not stored.
            book.SetFrontCoverLocation(null, "x.jpg");
            Assert.Null(book.FrontCover);

            // A book added yesterday is no longer new, and clearing DateAdd does not make it new
            // again.
            book.DateAdd = DateTime.Now.AddDays(-1);
            Assert.False(book.IsNew);
            book.DateAdd = null;
            Assert.False(book.IsNew);
        }

        [Fact]
        public void ValidateReportsTheResourceMessages()
        {
            var book = new Book();
            // Validate records the error so that HasErrors sees it. The message itself is read by
            // calling Validator directly with the same property name.
            Assert.False(book.Validate(string.Empty, "Title"));
            Assert.True(book.HasErrors);
            var result = new List<ValidationResult>();
            Validator.TryValidateProperty(string.Empty, new ValidationContext(book) { MemberName = "Title" }, result);
            Assert.Equal(Strings.TitleMandatory, result[0].ErrorMessage);

            // 256 characters is one more than the 255 limit named in the formatted message.
            Assert.False(book.Validate(new string('t', 256), "Title"));
            result.Clear();
            Validator.TryValidateProperty(new string('t', 256), new ValidationContext(book) { MemberName = "Title" }, result);
            Assert.Equal(string.Format(Strings.FieldMaxLenght, "Title", 255), result[0].ErrorMessage);

            // A valid value replaces the title's earlier errors, so HasErrors goes back to false.
            Assert.True(book.Validate("A title", "Title"));
            Assert.False(book.HasErrors);
            // LCCN allows exactly 30 characters, the same length its setter cuts to.
            Assert.True(book.Validate(new string('l', 30), "LCCN"));
            Assert.False(book.Validate(new string('l', 31), "LCCN"));
        }

        [Fact]
        public void ValidatePublishDateKeepsToTheStoreRange()
        {
            var context = new ValidationContext(new Book());
            // ValidatePublishDate is a static check that a custom-validation attribute can call. A
            // date inside the range returns Success.
            Assert.Equal(ValidationResult.Success, Book.ValidatePublishDate(new DateTime(2000, 1, 1), context));
            var early = new DateTime(1700, 1, 1);
            var result = Book.ValidatePublishDate(early, context);
            // A date before the lower bound gets the formatted range message, holding the date and
            // both bounds. The second assertion makes sure the resource key was not returned in
            // place of its text.
            Assert.Equal(string.Format(Strings.ValueMustBeBetween, early, new DateTime(1753, 1, 1), new DateTime(9999, 12, 31)), result.ErrorMessage);
            Assert.NotEqual("ValueMustBeBetween", result.ErrorMessage);
        }
    }
}
