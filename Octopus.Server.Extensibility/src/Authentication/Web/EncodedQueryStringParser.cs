using System;
using System.Collections.Generic;

namespace Octopus.Server.Extensibility.Authentication.Web
{
    /// <summary>
    /// Splits a URL-encoded query string ("?a=1&amp;b=2", the leading "?" optional) into decoded
    /// parameters, in order; a repeated name gives one parameter each time.
    /// </summary>
    public class EncodedQueryStringParser
    {
        public IReadOnlyList<QueryStringParameter> Parse(string? encodedQueryString)
        {
            var result = new List<QueryStringParameter>();
            if (string.IsNullOrEmpty(encodedQueryString))
                return result;

            foreach (var pair in encodedQueryString.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = pair.IndexOf('=');
                var name = separator < 0 ? pair : pair.Substring(0, separator);
                var value = separator < 0 ? string.Empty : pair.Substring(separator + 1);
                result.Add(new QueryStringParameter(Decode(name), Decode(value)));
            }

            return result;
        }

        static string Decode(string value) => Uri.UnescapeDataString(value.Replace('+', ' '));
    }
}
