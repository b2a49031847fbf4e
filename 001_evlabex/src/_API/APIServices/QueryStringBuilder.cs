using System;
using System.Linq;

namespace evlabex._API.APIServices
{
    /// <summary>
    /// Builds the query part for the search calls, whose templates end in "?".
    /// </summary>
    internal static class QueryStringBuilder
    {
        /// <summary>
        /// Joins name=value pairs with '&amp;'. Null or blank values are left out, so they do not
        /// narrow a search, and the rest are escaped, so a name such as "A&amp;B" survives.
        /// </summary>
        public static string Join(params (string Name, string Value)[] parameters)
        {
            return string.Join("&", parameters
                .Where(p => !string.IsNullOrWhiteSpace(p.Value))
                .Select(p => p.Name + "=" + Uri.EscapeDataString(p.Value)));
        }
    } //QueryStringBuilder

} // namespace evlabex._API.APIServices
