using System;
using System.Linq;
using Roam.Infrastructure;
using Roam.Utils;

namespace Roam.Security
{
    /// <summary>
    /// The server address and optional login read from a set-up link such as
    /// "url=https://server&amp;username=jo&amp;password=secret".
    /// </summary>
    public class UrlAndCredentials
    {
        public string Url { get; private set; }
        public string Username { get; private set; }
        public string Password { get; private set; }

        /// <summary>
        /// Keys are matched ignoring case; a link without a url throws a ValidationException.
        /// </summary>
        public static UrlAndCredentials FromQueryString(string query)
        {
            var values = (query ?? string.Empty).TrimStart('?')
                .Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .GroupBy(pair => Uri.UnescapeDataString(pair[0]), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.Last().Length > 1 ? Uri.UnescapeDataString(g.Last()[1]) : string.Empty,
                    StringComparer.OrdinalIgnoreCase);

            var result = new UrlAndCredentials
            {
                Url = values.GetValueOrDefault("url"),
                Username = values.GetValueOrDefault("username"),
                Password = values.GetValueOrDefault("password")
            };

            if (!result.Url.HasValue())
            {
                throw new ValidationException(AppResources.InvalidServerAddress);
            }

            return result;
        }
    }
}
