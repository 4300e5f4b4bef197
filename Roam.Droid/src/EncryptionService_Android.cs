using System.IO;
using System.Security.Cryptography;
using System.Text;
using Roam.Services;

[assembly: Xamarin.Forms.Dependency(typeof(Roam.Droid.EncryptionService_Android))]

namespace Roam.Droid
{
    /// <summary>
    /// AES-256 in CBC mode with a key hashed from the key string and a random IV stored in front of
    /// the data.
    /// </summary>
    public class EncryptionService_Android : IEncryptionService
    {
        public byte[] Encrypt(byte[] data, string key)
        {
            using (var aes = CreateAes(key))
            {
                aes.GenerateIV();
                var encrypted = aes.EncryptCbc(data, aes.IV);

                using (var stream = new MemoryStream())
                {
                    stream.Write(aes.IV);
                    stream.Write(encrypted);
                    return stream.ToArray();
                }
            }
        }

        public byte[] Decrypt(byte[] encryptedData, string key)
        {
            using (var aes = CreateAes(key))
            {
                return aes.DecryptCbc(encryptedData[16..], encryptedData[..16]);
            }
        }

        static Aes CreateAes(string key)
        {
            var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return aes;
        }
    }
}
