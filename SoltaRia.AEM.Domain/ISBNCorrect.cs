/*
 * Validation attributes for ISBN-10 and ISBN-13 values, which pass the check on to
 * ISBN.CheckISBN10 and ISBN.CheckISBN13.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace SoltaRia.AEM.Domain
{
    public class ISBN10Correct : ValidationAttribute
    {
        public string ISBN10 { get; set; }
        public ISBN10Correct(string isbn10)
        {
            ISBN10 = isbn10;
        }

        public override bool IsValid(object value)
        {
            // Null, or a value whose ToString is empty, counts as valid, so only entered values
            // are checked.
            if (value == null || String.IsNullOrEmpty(value.ToString()))
            {
                return true;
            }
            return ISBN.CheckISBN10(value.ToString());
        }
    }

    public class ISBN13Correct : ValidationAttribute
    {
        public string ISBN13 { get; set; }
        public ISBN13Correct(string isbn13)
        {
            ISBN13 = isbn13;
        }

        public override bool IsValid(object value)
        {
            // Same rule as above: empty input passes, and only non-empty text reaches the ISBN-13
            // check.
            if (value == null || String.IsNullOrEmpty(value.ToString()))
            {
                return true;
            }
            return ISBN.CheckISBN13(value.ToString());
        }
    }
}
