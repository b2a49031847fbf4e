/*
 * String helpers for cleaning up, validating and displaying input: collapsing spaces, formatting
 * US-style phone numbers, checking for whitespace, digits and email shape, building relative time
 * labels, and pulling out a URL line. Null input yields "", false or (for the whitespace check)
 * true, except in ParseOutURLFromFileURL.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
namespace evlabex._Helpers
{
    public static class SDPStringSugar
    {
        /// <summary>
        /// Matches only runs of two or more space characters and leaves tabs and newlines alone, so
        /// "a   b" becomes "a b".
        /// </summary>
        public static string CombineExcessiveSpaces(this string toProcess)
        {
            if (toProcess == null)
            {
                return "";
            }

            var options = RegexOptions.None;
            var regex = new Regex("[ ]{2,}", options);
            return regex.Replace(toProcess, " ");
        }

        /// <summary>
        /// Strips non-digits, drops every leading 1, then lays out by length: "+1 (555) 123-4567"
        /// becomes "5551234567" and then "(555) 123-4567". "55" gives "(55)", "5551" gives "(555)
        /// 1", and exactly three digits give "(555) " with a trailing space. Eleven digits lose
        /// their last digit first.
        /// </summary>
        public static string PhoneNumberFormatter(this string value)
        {
            if (value == null)
            {
                return "";
            }

            value = new Regex(@"\D")
                .Replace(value, string.Empty); //removes anything that's not numeric

            value = value.TrimStart('1');

            //formatting...
            if (value.Length == 0)
                value = "";
            else if (value.Length < 3)
                value = $"({value.Substring(0, value.Length)})"; //currently input 1 charactor, show "(x)"
            else if (value.Length < 7)
                value =
                    $"({value.Substring(0, 3)}) {value.Substring(3, value.Length - 3)}"; //currently input 3 charactors, show "(xxx) xx"
            else if (value.Length < 11)
                value =
                    $"({value.Substring(0, 3)}) {value.Substring(3, 3)}-{value.Substring(6)}"; //currently input 6 characters or more, show "(xxx) xxx-xx"
            else if (value.Length > 10) //copy and paste input
            {
                value = value.Remove(value.Length - 1, 1);
                value =
                    $"({value.Substring(0, 3)}) {value.Substring(3, 3)}-{value.Substring(6)}"; //currently input 6 characters or more, show "(xxx) xxx-xx"
            }

            return value;
        }

        public static string RemoveAllWhitespaceFromString(string value)
        {
            if (value == null)
            {
                return "";
            }

            // char.IsWhiteSpace also removes tabs, newlines and other Unicode spaces, not only '
            // '.
            return new string(value.ToCharArray()
                .Where(c => !char.IsWhiteSpace(c))
                .ToArray());
        }

        public static bool IsStringWhitespaceOrEmpty(this string value)
        {
            // Returns true for null, for "", and for strings such as " \t\n" that hold only
            // whitespace.
            return value == null || SDPStringSugar.RemoveAllWhitespaceFromString(value) == "";
        }

        public static bool IsDigitsOnly(this string str)
        {
            if (str == null)
            {
                return false;
            }

            // Only ASCII '0' to '9' pass. An empty string returns true because the loop never
            // runs.
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }

        public static bool IsValidEmail(this string email)
        {
            if (email == null)
            {
                return false;
            }

            Regex regx = new Regex("^([\\w\\.\\-\\+]+)@([\\w\\-]+)((\\.(\\w){2,})+)$");
            if (!regx.Match(email).Success)
            {
                return false;
            }

            return true;
        }

        public static string ReturnEmptyStringIfNull(this string str)
        {
            if (str == null)
            {
                return "";
            }

            return str;
        }

        public static string GetTimeLabelText(DateTime itemTime)
        {
            string dateText;
            string timeText;
            // A future itemTime gives a negative difference, which is under one minute and so
            // shows "Now".
            var timeDifferenceFromNow = DateTime.Now - itemTime;
            if (timeDifferenceFromNow.TotalMinutes < 1)
            {
                dateText = "";
                timeText = "Now";
            }
            else if (timeDifferenceFromNow.TotalMinutes < 60)
            {
                dateText = "";
                // Minutes are floored, so 5.7 minutes reads "5m ago".
                timeText = Convert.ToInt32(Math.Floor(timeDifferenceFromNow.TotalMinutes)) + "m ago";
            }
            else if (timeDifferenceFromNow.TotalMinutes > 60 && timeDifferenceFromNow.TotalMinutes < 61)
            {
                // Only differences strictly between 60 and 61 minutes get this text; later items
                // from the same day show the culture's short time.
                dateText = "";
                timeText = "1 hour ago";
            }
            else if (itemTime.Date == DateTime.Now.Date)
            {
                dateText = "";
                timeText = itemTime.ToString("t");
            }
            else if (itemTime.Date == DateTime.Now.Date.AddDays(-1))
            {
                dateText = "Yesterday, ";
                timeText = itemTime.ToString("t");
            }
            else if (itemTime.Date > DateTime.Now.Date.AddDays(-7))
            {
                // Dates within the last seven calendar days show the weekday name; older dates
                // fall through to the culture's short date.
                dateText = itemTime.ToString("dddd, ");
                timeText = itemTime.ToString("t");
            }
            else
            {
                dateText = itemTime.ToString("d") + " ";
                timeText = itemTime.ToString("t");
            }

            return dateText + timeText;
        }

        /// <summary>
        /// Takes the text after the first "URL=" up to the next "\r\n", so "URL=abc\r\nX" yields
        /// "abc". With no "URL=", or no CRLF after it, the result is "". A null argument throws
        /// NullReferenceException.
        /// </summary>
        public static string ParseOutURLFromFileURL(string fullURLDataString)
        {
            string urlStr = "";
            int indexOf = fullURLDataString.IndexOf("URL=", StringComparison.Ordinal);
            if (indexOf != -1)
            {
                string subString = fullURLDataString.Substring(indexOf + "URL=".Length);
                indexOf = subString.IndexOf("\r\n", StringComparison.Ordinal);
                if (indexOf != -1)
                {
                    urlStr = subString.Substring(0, indexOf);
                }
            }

            return urlStr;
        }
    }
}
