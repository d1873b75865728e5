// Stand-in for the maker's shared helpers: only the members the parts call.
using System;
using System.Collections.Generic;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class DictionaryExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out var value) ? value : default(TValue);
        }
    }

    public static class UrlHelper
    {
        /// <summary>The absolute address in a URL as a browser shows it; "http://" is assumed when no scheme is given.</summary>
        public static Uri ExtractUrl(string url)
        {
            url = url.Trim();
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Scheme != Uri.UriSchemeFile)
                return uri;
            return new Uri("http://" + url, UriKind.Absolute);
        }
    }
}
