/*
 * Stores class-typed values as JSON strings under string keys in the secure storage behind
 * IFileUtils. Set serialises and writes a value, or removes the key when the value is null. Get
 * returns null whenever storage gives back null, so a key that was set to null reads as absent.
 * Every method throws ArgumentNullException for a null key before touching storage.
 */
using System;
using Newtonsoft.Json;
using Roam.Utils;

namespace Roam.Data
{
    public class SecureRepository : ISecureRepository
    {
        private readonly IFileUtils _fileUtils;

        public SecureRepository(IFileUtils fileUtils)
        {
            _fileUtils = fileUtils;
        }

        public T Get<T>(string key) where T : class
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            
            var result = _fileUtils.GetSecureValue(key);
            return result == null ? null : JsonConvert.DeserializeObject<T>(result);
        }

        public void Set<T>(string key, T value) where T : class
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (value == null)
            {
                Remove(key);
                return;
            }
            
            var serialisedValue = JsonConvert.SerializeObject(value);
            _fileUtils.SetSecureValue(key, serialisedValue);
        }

        public void Remove(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            
            _fileUtils.RemoveSecureValue(key);
        }
    }
}
