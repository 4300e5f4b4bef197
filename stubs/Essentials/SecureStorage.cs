// Stands in for Xamarin.Essentials.SecureStorage: the values are kept in a file in the app data folder, one
// key and value a line, each in Base64, split by a tab.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Every call rereads and rewrites one whole file under a single lock; unlike Essentials,
    /// values are only Base64-encoded, not encrypted with the platform keystore, and there is no
    /// RemoveAll.
    /// </summary>
    public static class SecureStorage
    {
        private static readonly object _lock = new object();

        private static string StorePath => Path.Combine(FileSystem.AppDataDirectory, "securestorage");

        public static Task<string> GetAsync(string key)
        {
            lock (_lock)
            {
                return Task.FromResult(Read().TryGetValue(key, out var value) ? value : null);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            lock (_lock)
            {
                var values = Read();
                values[key] = value;
                Write(values);
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (_lock)
            {
                var values = Read();
                if (!values.Remove(key))
                {
                    return false;
                }
                Write(values);
                return true;
            }
        }

        private static Dictionary<string, string> Read()
        {
            if (!File.Exists(StorePath))
            {
                return new Dictionary<string, string>();
            }
            return File.ReadAllLines(StorePath)
                .Select(line => line.Split('\t'))
                .ToDictionary(parts => Decode(parts[0]), parts => Decode(parts[1]));
        }

        private static void Write(Dictionary<string, string> values)
        {
            File.WriteAllLines(StorePath, values.Select(pair => Encode(pair.Key) + "\t" + Encode(pair.Value)));
        }

        private static string Encode(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        private static string Decode(string text) => Encoding.UTF8.GetString(Convert.FromBase64String(text));
    }
}
