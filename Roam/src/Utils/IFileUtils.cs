/*
 * File and secure-storage helpers. Loading and saving files take an IEncryptionService on each
 * call, while form icons and custom images are saved and read without one.
 */
using System.Collections.Generic;
using Roam.Services;

namespace Roam.Utils
{
    public interface IFileUtils
    {
        byte[] LoadFileData(string fileName, IEncryptionService encryptionService);
        /// <summary>
        /// maxWidthHeight is a float limit, whereas ResizeImage takes a scale ratio instead.
        /// </summary>
        void ResizeAndSavePhoto(string fileName, byte[] imageData, float maxWidthHeight, IEncryptionService encryptionService);
        byte[] ResizeImage(byte[] imageData, float scaleRatio);
        byte[] ResizeImageToMaxWidth(byte[] imageData);
        void SaveFile(string fileName, byte[] fileData, IEncryptionService encryptionService);
        void DeleteFile(string fileName);
        void SetSecureValue(string key, string value);
        string GetSecureValue(string key);
        void RemoveSecureValue(string key);
        /// <summary>
        /// Returns the credentials as one key/value pair of strings.
        /// </summary>
        KeyValuePair<string, string> RetrieveCredentials();
        void SaveFormIcon(byte[] iconData, string fileName);
        byte[] GetFormIcon(string fileName);
        string GetTextFileContents(string fileName);
        void ReplaceTextFileContents(string fileName, string settingsText);
        void SaveCustomImage(string fileName, byte[] fileData);
        byte[] GetCustomImage(string fileName);
        void DeleteCustomImage(string fileName);
        void ClearCustomImages();
    }
}
