/*
 * Encrypts and decrypts byte arrays, with each call taking its key as a string.
 */
namespace Roam.Services
{
    public interface IEncryptionService
    {
        byte[] Encrypt(byte[] data, string key);
        byte[] Decrypt(byte[] encryptedData, string key);
    }
}
