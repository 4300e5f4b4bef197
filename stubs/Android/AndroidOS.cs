// Stands in for Android.OS.Bundle and Android.Net.Uri (Mono.Android): a keyed bag of values, and a parsed URI
// whose Query is decoded as Android's is.
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public bool IsEmpty => _values.Count == 0;

        public bool ContainsKey(string key) => _values.ContainsKey(key);

        public string GetString(string key) => _values.TryGetValue(key, out var value) ? value as string : null;

        /// <summary>
        /// A missing key or a value of another type reads as false, as on Android.
        /// </summary>
        public bool GetBoolean(string key) => _values.TryGetValue(key, out var value) && value is bool flag && flag;

        public void PutString(string key, string value) => _values[key] = value;

        public void PutBoolean(string key, bool value) => _values[key] = value;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly System.Uri _uri;
        readonly string _text;

        Uri(string text)
        {
            _text = text;
            _uri = new System.Uri(text, System.UriKind.RelativeOrAbsolute);
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme => _uri.IsAbsoluteUri ? _uri.Scheme : null;

        public string Query => _uri.IsAbsoluteUri && _uri.Query.Length > 1 ? System.Uri.UnescapeDataString(_uri.Query.Substring(1)) : null;

        public override string ToString() => _text;
    }
}
