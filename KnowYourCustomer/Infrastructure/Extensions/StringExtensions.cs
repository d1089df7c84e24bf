/*
 * Splits text containing anchor tags with a target of _blank into an ordered list of (text, URI)
 * pairs. Plain stretches of text get a null URI.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace KnowYourCustomer.Infrastructure.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Named groups capture the URI and the link text. Regex.Split returns captured groups
        /// alongside the plain parts, and the loop below relies on that.
        /// </summary>
        private static readonly Regex UriRegex = new Regex(
               @"()<a href=""(?<Uri>.+?)"" target=""_blank"">(?<Text>.+?)</a>");

        public static IList<KeyValuePair<string, string>> ParseLinksInText(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new List<KeyValuePair<string, string>>();
            }

            var linkMatches = UriRegex.Matches(text);
            // Text without any anchor yields an empty list, not a single plain section.
            if (linkMatches.Count == 0)
            {
                return new List<KeyValuePair<string, string>>();
            }

            var links = new List<KeyValuePair<string, string>>();
            foreach (Match match in linkMatches)
            {
                if (match.Success)
                {
                    links.Add(new KeyValuePair<string, string>(match.Groups["Text"].Value, match.Groups["Uri"].Value));
                }
            }

            string currentUri = null;
            var ret = new List<KeyValuePair<string, string>>();
            // Example: for "Go <a href="u" target="_blank">here</a> now", Split gives "Go ", "",
            // "u", "here", " now". The loop yields ("Go ", null), ("here", "u"), (" now", null)
            // and skips the empty section from the unnamed group.
            foreach (var section in UriRegex.Split(text))
            {
                if (links.Any(x => x.Value == section))
                {
                    // A section equal to a link's URI is remembered and paired with the next
                    // section that matches a link text.
                    currentUri = section;
                }
                else if (!string.IsNullOrEmpty(section))
                {
                    if (!string.IsNullOrEmpty(currentUri) && links.Any(x => x.Key == section))
                    {
                        ret.Add(new KeyValuePair<string, string>(section, currentUri));
                        currentUri = null;
                    }
                    else
                    {
                        ret.Add(new KeyValuePair<string, string>(section, null));
                    }
                }
            }

            return ret;
        }
    }
}
