namespace Roam.Services
{
    public interface IEncryptionService
    {
        /// <summary>
        /// The same key string must be passed to Decrypt.
        /// </summary>
        byte[] Encrypt(byte[] imageToEncrypt, string key);
        byte[] Decrypt(byte[] imageToDecrypt, string key);
    }
}
