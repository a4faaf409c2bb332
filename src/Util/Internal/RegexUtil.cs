using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Zebra.Sdk.Util.Internal
{
    internal static class RegexUtil
    {
        /// <summary>
        /// The whole first match, then each of its groups ("" for a group that took no part);
        /// empty when nothing matches.
        /// </summary>
        public static List<string> GetMatches(string pattern, string text)
        {
            List<string> matches = new List<string>();
            Match match = Regex.Match(text, pattern);
            if (match.Success)
            {
                foreach (Group group in match.Groups)
                {
                    matches.Add(group.Value);
                }
            }
            return matches;
        }
    }
}
