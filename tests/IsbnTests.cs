/*
 * Tests for the static ISBN helpers: check-digit tests for both lengths, conversion between the
 * two lengths, digit extraction and finding ISBNs in free text. They also cover the two validation
 * attributes built on the checks. The theories list one case per line, valid and invalid, so a
 * change to a rule shows which inputs it affects.
 */
using System.Linq;
using SoltaRia.AEM.Domain;
using Xunit;

namespace AEM.Tests
{
    public class IsbnTests
    {
        [Fact]
        public void ChecksConvertsAndFindsIsbns()
        {
            Assert.True(ISBN.CheckISBN10("0-306-40615-2"));
            Assert.True(ISBN.CheckISBN13("978-0-306-40615-7"));
            Assert.Equal("9780306406157", ISBN.ConvertISBN10ToISBN13("0-306-40615-2"));
            Assert.Equal("0306406152", ISBN.ConvertISBN13ToISBN10("9780306406157"));
            // Both forms found in the text come back as ISBN-13. The first two numbers are the
            // same book and appear only once, and 0-8044-2957-X becomes 9780804429573.
            var found = ISBN.GetISBN13sFromText("ISBN 0-306-40615-2, also 978-0-306-40615-7 and 0-8044-2957-X", false).ToArray();
            Assert.Equal(new[] { "9780306406157", "9780804429573" }, found);
            Assert.Equal("9780306406157", ISBN.GetISBN13fromText("see 0306406152", true));
            Assert.True(new ISBN10Correct(null).IsValid("0306406152"));
            Assert.False(new ISBN13Correct(null).IsValid("9780306406158"));
        }

        /// <summary>
        /// A final X counts as ten in either case, and so does the Cyrillic Х that looks like it.
        /// 0306406020 shows that a check value of 11 is written as 0. Wrong lengths, letters inside
        /// the number and an empty string all fail.
        /// </summary>
        [Theory]
        [InlineData("0-8044-2957-X", true)]
        [InlineData("0-8044-2957-x", true)]
        [InlineData("0-8044-2957-Х", true)]
        [InlineData("0306406020", true)]
        [InlineData("0306406153", false)]
        [InlineData("0123456789", false)]
        [InlineData("9780306406", false)]
        [InlineData("03064A6152", false)]
        [InlineData("030640615", false)]
        [InlineData("", false)]
        public void CheckISBN10(string isbn, bool valid)
        {
            Assert.Equal(valid, ISBN.CheckISBN10(isbn));
        }

        [Theory]
        [InlineData("979-10-90636-07-1", true)]
        [InlineData("9781558608320", true)]
        [InlineData("9780123456786", false)]
        [InlineData("9770306406157", false)]
        [InlineData("9789780306403", false)]
        [InlineData("978030640615X", false)]
        public void CheckISBN13(string isbn, bool valid)
        {
            Assert.Equal(valid, ISBN.CheckISBN13(isbn));
        }

        [Fact]
        public void ConversionsWriteCheckValuesTenAndZero()
        {
            // 155860832X becomes 978 + 155860832 with check digit 0, and converting back gives a
            // check value of 10, written as X. A 979 number has no ten-digit form and a short
            // input has no thirteen-digit form, so both give an empty string.
            Assert.Equal("9781558608320", ISBN.ConvertISBN10ToISBN13("155860832X"));
            Assert.Equal("155860832X", ISBN.ConvertISBN13ToISBN10("9781558608320"));
            Assert.Equal("0306406020", ISBN.ConvertISBN13ToISBN10("9780306406027"));
            Assert.Equal(string.Empty, ISBN.ConvertISBN13ToISBN10("9791090636071"));
            Assert.Equal(string.Empty, ISBN.ConvertISBN10ToISBN13("12345"));
        }

        [Fact]
        public void GetDigitFromStringKeepsCheckLetters()
        {
            // Hyphens, spaces and other letters are dropped, while digits and the X-like check
            // letters are kept. Null text yields no ISBNs, and text without a number yields an
            // empty string.
            Assert.Equal("080442957X", ISBN.GetDigitFromString("0-8044-2957-X"));
            Assert.Equal("1x2Х", ISBN.GetDigitFromString("a1 x-2Хz"));
            Assert.Empty(ISBN.GetISBN13sFromText(null, true));
            Assert.Equal(string.Empty, ISBN.GetISBN13fromText("no number here", false));
        }
    }
}
