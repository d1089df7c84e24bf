using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Common.XamarinForms.Toolkit
{
    /// <summary>
    /// String helpers. The comparisons ignore case with the invariant rules and accept nulls.
    /// </summary>
    public static class ExtensionForString
    {
        /// <summary>
        /// Characters a file or folder name must not hold on any system the app runs on, plus '#'
        /// (file names end up in file URIs) and the escape character itself.
        /// </summary>
        private const string InvalidIoCharacters = "\\/:*?\"<>|#~";

        /// <summary>
        /// A dot-atom local part, then dot-separated domain labels of letters, digits and inner
        /// hyphens, the last of which starts with a letter.
        /// </summary>
        private static readonly Regex EmailRegex = new Regex(
            @"^[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+(\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+)*"
            + @"@([\p{L}\p{N}]([\p{L}\p{N}-]*[\p{L}\p{N}])?\.)+\p{L}([\p{L}\p{N}-]*[\p{L}\p{N}])?$",
            RegexOptions.CultureInvariant);

        /// <summary>
        /// True when both are null or both hold the same text, ignoring case.
        /// </summary>
        public static bool EqualsIngoreCase(this string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// False when either is null.
        /// </summary>
        public static bool StartsWithIgnoreCase(this string a, string b)
        {
            return a != null && b != null && a.StartsWith(b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// -1 when either is null or b is not found.
        /// </summary>
        public static int IndexOfIngoreCase(this string a, string b)
        {
            return a == null || b == null ? -1 : a.IndexOf(b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Makes a file or folder name that is valid everywhere: each character that a file system
        /// or a file URI does not take, and control characters, become '~' and two hex digits
        /// ("*AB|C" gives "~2AAB~7CC"). Different texts stay different names, so "*ABC" and
        /// "_ABC" (codes of two environments) never share a folder. Null gives null.
        /// </summary>
        public static string ReplaceInvalidIoCharacters(this string s)
        {
            if (s == null)
            {
                return null;
            }

            var builder = new StringBuilder(s.Length);
            foreach (var c in s)
            {
                if (c < ' ' || InvalidIoCharacters.IndexOf(c) >= 0)
                {
                    builder.Append('~').Append(((int)c).ToString("X2"));
                }
                else
                {
                    builder.Append(c);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Splits at each separator, keeping empty parts ("a||||" gives "a" and ""). Null gives
        /// null and an empty text gives no parts.
        /// </summary>
        public static string[] ToStringArray(this string s, string separator)
        {
            if (s == null)
            {
                return null;
            }

            return s.Length == 0 ? new string[0] : s.Split(new[] { separator }, StringSplitOptions.None);
        }

        /// <summary>
        /// True for an address such as "jane.doe@example.co.uk"; false for null, blanks, spaces,
        /// a missing or doubled '@', or a domain without a dot.
        /// </summary>
        public static bool IsValidEmail(string text)
        {
            return text != null && EmailRegex.IsMatch(text);
        }
    }
}
