/*
 * Static helpers that validate ISBN-10 and ISBN-13 check digits, convert between the two forms,
 * and pull valid ISBNs out of free text as ISBN-13 strings. Both check methods strip hyphens and
 * spaces. They reject the placeholder numbers in UncorrectISBN and anything starting "978978", and
 * they return false on any exception instead of throwing. The converters return an empty string on
 * bad input. GetISBN13sFromText matches two regular expressions from Constants against the text,
 * validates each match, converts ISBN-10 matches to ISBN-13 and returns the distinct results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Data;
using System.Data.Entity;

namespace SoltaRia.AEM.Domain
{
    public static partial class ISBN
    {
        #region ISBN
        /// <summary>
        /// True for null or empty input, an exact entry of UncorrectISBN, or a "978978" prefix. The
        /// match is exact, so separators must be stripped first, as both check methods do.
        /// </summary>
        public static bool IsUncorrectISBN(string isbn)
        {
            
            if (string.IsNullOrEmpty(isbn))
                {
                return true;
                }
            
            if (Array.IndexOf(UncorrectISBN, isbn) > -1)
            {
                return true;
            }
            if (isbn.StartsWith("978978"))
            {
                return true;
            }

            return false;
        }

        public static bool CheckISBN10(string isbn)
        {
            try
            {
                if (string.IsNullOrEmpty(isbn))
                {
                    return false;
                }
                isbn = isbn.Replace("-", string.Empty).Replace(" ", string.Empty);
                if (isbn.Length != 10)
                {
                    return false;
                }
                if (IsUncorrectISBN(isbn))
                { return false; }

                // A ten-character value starting with 978 is refused even when its checksum holds.
                if (isbn.StartsWith("978"))
                {
                    return false;
                }

                var summ = 0;

                var iter = 10;


                var arrChars = isbn.ToCharArray();
                // Weights 10 down to 2 over the first nine characters, each of which must be a
                // digit. For 0306406152 the products 0, 27, 0, 42, 24, 0, 24, 3 and 10 sum to 130.
                for (int i = 0; i < arrChars.Length - 1; i++)
                {
                    int curChar;
                    if (!int.TryParse(arrChars[i].ToString(), out curChar))
                    {
                        return false;
                    }
                    summ += curChar * (iter);
                    iter--;
                }
                int check;
                // The result is in 1..11: 130 % 11 = 9 gives 11 - 9 = 2, matching the final 2. A
                // value of 10 stands for X, and 11 for the digit 0.
                int last = 11 - (summ % 11);
                // Accepts the Latin X or the Cyrillic Х, in either case, as the value 10.
                if (string.Compare(isbn.Substring(9, 1).ToUpper(), "X") == 0 || string.Compare(isbn.Substring(9, 1).ToUpper(), "Х") == 0)
                {
                    check = 10;
                }
                else
                {
                    // Any other non-digit in the check position makes the number invalid.
                    if (Char.IsDigit(char.Parse(isbn.Substring(9, 1))))
                    {
                        check = Convert.ToInt32(isbn.Substring(9, 1));
                    }
                    else
                    {
                        return false;
                    }
                }

                // A remainder of 0 gives last = 11, which the check digit 0 represents.
                if (last == 11 && check == 0)
                {
                    return true;
                }
                if (check == last)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// For a 13-digit ISBN, the check digit is calculated as follows:
        /// Multiply each of the first 12 digits by 1 or 3, alternately, starting with 1.
        /// Add these products.
        /// Take the remainder of the sum divided by 10.
        /// Subtract it from 10. If the difference is 10, use 0 in the check digit position.
        /// </summary>
        public static bool CheckISBN13(string isbn13)
        {
            try
            {
                if (string.IsNullOrEmpty(isbn13))
                {
                    return false;
                }
                isbn13 = isbn13.Replace("-", string.Empty).Replace(" ", string.Empty);
                if (isbn13.Length != 13)
                {
                    return false;
                }
                if (IsUncorrectISBN(isbn13))
                { return false; }

                var arrChars = isbn13.ToCharArray();

                // Only the 978 and 979 prefixes are accepted.
                if (!isbn13.StartsWith("978") && !isbn13.StartsWith("979"))
                {
                    return false;
                }

                var summ = 0;
                // i runs from 1 to 12 over the first twelve characters, weighting odd positions 1
                // and even positions 3. For 9780306406157 the sum is 93, so last = 10 - 3 = 7,
                // which matches the final 7.
                for (int i = 1; i < arrChars.Length; i++)
                {
                    if (!char.IsDigit(arrChars[i - 1]))
                    {
                        return false;
                    }
                    var curChar = Convert.ToInt32(arrChars[i - 1].ToString());
                    if (i % 2 == 0)
                    {
                        summ += curChar * 3;
                    }
                    else
                    {
                        summ += (curChar);
                    }
                }
                // A non-digit check character such as X makes Convert throw; the catch turns that
                // into false.
                var check = Convert.ToInt32(isbn13.Substring(12, 1));
                var last = 10 - (summ % 10);
                if (last == 10 && check == 0)
                {
                    return true;
                }
                if (check == last)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The ISBN-10 check digit is not validated; it is dropped and a new check digit is
        /// computed for the 978 form. For example, "0-306-40615-2" becomes "9780306406157".
        /// IsUncorrectISBN is not consulted.
        /// </summary>
        public static string ConvertISBN10ToISBN13(string isbn10)
        {
            try
            {
                if (string.IsNullOrEmpty(isbn10))
                {
                    return string.Empty;
                }
                isbn10 = isbn10.Replace("-", string.Empty).Replace(" ", string.Empty);
                if (isbn10.Length != 10)
                {
                    return string.Empty;
                }

                var res = "978" + isbn10.Substring(0, 9);

                var arrChars = res.ToCharArray();

                var summ = 0;
                // Runs over all twelve characters, weighting positions 1 and 3 alternately; a
                // non-digit among the first nine input characters gives an empty result.
                for (int i = 1; i < arrChars.Length + 1; i++)
                {
                    int curChar;
                    if (!int.TryParse(arrChars[i - 1].ToString(), out curChar))
                    {
                        return string.Empty;
                    }
                    if (i % 2 == 0)
                    {
                        summ += curChar * 3;
                    }
                    else
                    {
                        summ += curChar;
                    }

                }
                var last = 10 - (summ % 10);

                // A sum that is a multiple of 10 gives check digit 0 instead of 10.
                if (summ % 10 == 0)
                {
                    last = 0;
                }
                return res + last;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Only 978 numbers are converted; any other prefix, including 979, gives an empty string.
        /// The ISBN-13 check digit is not validated.
        /// </summary>
        public static string ConvertISBN13ToISBN10(string isbn13)
        {
            try
            {
                if (string.IsNullOrEmpty(isbn13))
                {
                    return string.Empty;
                }
                isbn13 = isbn13.Replace("-", string.Empty).Replace(" ", string.Empty);
                if (isbn13.Length != 13)
                {
                    return string.Empty;
                }
                if (isbn13.Substring(0, 3) != "978")
                {
                    return string.Empty;
                }

                // Takes the nine digits between the prefix and the ISBN-13 check digit:
                // "9780306406157" gives "030640615", whose weighted sum of 130 yields check digit
                // 2 and the result "0306406152".
                var res = isbn13.Substring(3, 9);

                var arrChars = res.ToCharArray();

                var summ = 0;
                var iter = 10;
                for (int i = 0; i < arrChars.Length; i++)
                {
                    int curChar;
                    if (!int.TryParse(arrChars[i].ToString(), out curChar))
                    {
                        return string.Empty;
                    }
                    summ += curChar * (iter);
                    iter--;
                }

                var last = 11 - (summ % 11);

                switch (last)
                {
                    // 10 is written as X, and 11 (a sum divisible by 11) as 0.
                    case 10:
                        res += "X";
                        break;
                    case 11:
                        res = res + 0;
                        break;
                    default:
                        res = res + last;
                        break;
                }

                return res;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }


        /// <summary>
        /// Exact strings rejected by IsUncorrectISBN; each ten-digit entry is followed by its 978
        /// thirteen-digit form with a correct check digit.
        /// </summary>
        public static string[] UncorrectISBN = {
                                                "0000000000", "9780000000002",
                                                "0123456789","9780123456786",
                                                "1111111111","9781111111113",
                                                "2222222222","9782222222224",
                                                "3333333333","9783333333335",
                                                "4444444444","9784444444446",
                                                "5555555555","9785555555557",
                                                "6666666666","9786666666668",
                                                "7777777777","9787777777779",
                                                "8888888888","9788888888880",
                                                "9999999999","9789999999991"
                                            };

        #endregion
        #region ISBN
        /// <summary>
        /// Returns the first result, where ISBNs found as ISBN-10 come before those found as
        /// ISBN-13, or an empty string when none is found.
        /// </summary>
        public static string GetISBN13fromText(string text, bool isOnlyDigit)
        {
            var lst = GetISBN13sFromText(text, isOnlyDigit);
            return lst == null ? string.Empty : lst.FirstOrDefault() ?? string.Empty;
        }
        public static IEnumerable<string> GetISBN13sFromText(string text, bool isOnlyDigit)
        {
            if (string.IsNullOrEmpty(text))
                {
                return new string[] { };
                }

            var lst = new List<string>();
            

            // With isOnlyDigit, separators are removed before matching, so neighbouring numbers in
            // the text run together.
            var str = isOnlyDigit ? GetDigitFromString(text) : text;


            var rx = new Regex(Constants.REGEX_ISBN10);
            if (rx.IsMatch(str))
            {
                var mc = rx.Matches(str);
                for (int i = 0; i < mc.Count; i++)
                {
                    // Each whole match is reduced to digits and X before validation, so hyphenated
                    // matches can still pass.
                    var v = mc[i].Groups[0].Value.Trim();
                    v = GetDigitFromString(v);
                    if (CheckISBN10(v))
                    {
                        // Stored in ISBN-13 form, so an ISBN written both ways appears only once
                        // after Distinct.
                        lst.Add(ConvertISBN10ToISBN13(v));
                    }
                }


            }
            var rx2 = new Regex(Constants.REGEX_ISBN13);
            if (rx2.IsMatch(str))
            {
                var mc = rx2.Matches(str);
                for (int i = 0; i < mc.Count; i++)
                {
                    var v = mc[i].Groups[0].Value.Trim();
                    v = GetDigitFromString(v);
                    if (CheckISBN13(v))
                    {
                        lst.Add(v);
                    }
                }

            }

            // Drops empty strings and duplicates; the result is a lazy query over the list built
            // above.
            return lst.Where(s => !string.IsNullOrEmpty(s)).Distinct();
        }

        private static string AppendChar(string current, char item)
        {
            // The invariant culture makes the character's text form independent of the current
            // culture.
            return current + item.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Keeps the digits of the text in order, with the check characters x, X and the Cyrillic
        /// Х; "0-8044-2957-X" gives "080442957X".
        /// </summary>
        public static string GetDigitFromString(string text)
        {
            // text must not be null, because Where throws on a null source.
            return text.Where(c => char.IsDigit(c) || c == 'x' || c == 'X' || c == 'Х').Aggregate(string.Empty, AppendChar);
        }

        #endregion
    }
}
