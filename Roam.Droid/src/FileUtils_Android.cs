/*
 * Android file and secret storage. Data files under the documents folder pass through the supplied
 * IEncryptionService with a string key kept in Xamarin.Essentials secure storage, while icons and
 * custom images go to personal-folder subfolders and text files to the documents folder as plain
 * bytes. Photos can be measured from their bounds alone and scaled down before the encrypted save.
 * String secrets, such as stored credentials, live as raw secret-key entries in a Java KeyStore
 * that the constructor loads from a private app file; each set or remove rewrites that whole file
 * under a shared lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Android.Content;
using Android.Graphics;
using AndroidX.Core.Content;
using Java.Security;
using Roam.Services;
using Roam.Utils;
using Environment = System.Environment;
using File = System.IO.File;
using KeyStore = Java.Security.KeyStore;
using Path = System.IO.Path;
using IKey = Java.Security.IKey;
using JavaArray = Java.Lang.Reflect.Array;
using JavaClass = Java.Lang.Class;
using Javax.Crypto;
using Java.IO;
using Android.Runtime;

[assembly: Xamarin.Forms.Dependency(typeof(Roam.Droid.FileUtils_Android))]

namespace Roam.Droid
{
    public class FileUtils_Android : IFileUtils
    {
        const string KeyReference = "roam-db-key";
        readonly Context _context;
        readonly global::Java.Security.KeyStore _keyStore;
        readonly global::Java.Security.KeyStore.PasswordProtection _passwordProtection;
        /// <summary>
        /// Static, so every instance serializes its reads and writes of the key-store file on the
        /// same lock.
        /// </summary>
        static readonly object FileLock = new object();
        /// <summary>
        /// Private app file holding the serialized key store, read in the constructor and rewritten
        /// by SaveStore.
        /// </summary>
        const string SecureStorageFile = "roam.data";
        const string CredentialsAlias = "Roam.Credentials";
        /// <summary>
        /// Used both to load and store the key-store file and to protect each entry; the file and
        /// its entries must be read with the same value they were written with.
        /// </summary>
        static readonly char[] Password = "KEYSTORE_PASSWORD_PLACEHOLDER".ToCharArray();
        /// <summary>
        /// Cached JNI method ID for KeyStore.load(InputStream, char[]), looked up on the first
        /// LoadEmptyKeyStore call and reused afterwards.
        /// </summary>
        static IntPtr id_load_Ljava_io_InputStream_arrayC;

        public string Key
        {
            get
            {
                // Blocks the caller on the async read, and is read afresh on every load and save.
                // The first use makes the key.
                var key = Xamarin.Essentials.SecureStorage.GetAsync(KeyReference).Result;
                if (key == null)
                {
                    // 32 random bytes encode to a 44-character Base64 string, which is what
                    // IEncryptionService receives as the key.
                    key = Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
                    Xamarin.Essentials.SecureStorage.SetAsync(KeyReference, key).Wait();
                }
                return key;
            }
        }

        public FileUtils_Android()
        {
            _context = Android.App.Application.Context;
            _keyStore = global::Java.Security.KeyStore.GetInstance(global::Java.Security.KeyStore.DefaultType);
            _passwordProtection = new global::Java.Security.KeyStore.PasswordProtection(Password);

            try
            {
                lock (FileLock)
                {
                    using (var stream = _context.OpenFileInput(SecureStorageFile))
                    {
                        _keyStore.Load(stream, Password);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure above, including a missing file on first run or a file that does not
                // load with Password, leads here; the next SaveStore then replaces the file with
                // only the entries added since.
                LoadEmptyKeyStore(Password);
            }
        }

        public string FilePath(string fileName)
        {
            // A name with a subfolder, e.g. "a/b.dat", resolves into that subfolder of the
            // documents folder.
            return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), fileName);
        }

        public byte[] LoadFileData(string fileName, Roam.Services.IEncryptionService encryptionService)
        {
            byte[] encryptedBytes = File.ReadAllBytes(FilePath(fileName));
            // File.ReadAllBytes throws when the file is missing; the stored bytes are passed
            // through Decrypt with the current Key.
            return encryptionService.Decrypt(encryptedBytes, Key);
        }

        public byte[] ResizeImage(byte[] imageData, float scaleRatio)
        {
            // Load the bitmap
            Android.Graphics.Bitmap bitmap = Android.Graphics.BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

            // Both sides are divided by the same ratio and truncated by the int cast: 4000x3000 at
            // ratio 3 gives 1333x1000; a ratio below 1 enlarges.
            float newWidth = bitmap.Width / scaleRatio;
            float newHeight = bitmap.Height / scaleRatio;

            Android.Graphics.Bitmap scaledBitmap = Android.Graphics.Bitmap.CreateScaledBitmap(bitmap, (int)newWidth, (int)newHeight, false);

            byte[] data;

            using (MemoryStream ms = new MemoryStream())
            {

                // Re-encodes as JPEG at quality 100 whatever the input format; the scaled bitmap
                // is recycled only after its pixels are in the stream.
                scaledBitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, ms);
                scaledBitmap.Recycle();

                data = ms.ToArray();
            }

            bitmap.Recycle();

            return data;
        }

        public byte[] ResizeImageToMaxWidth(byte[] imageData)
        {
            // Load the bitmap
            var options = new Android.Graphics.BitmapFactory.Options{ InJustDecodeBounds = true };
            // With InJustDecodeBounds only OutWidth and OutHeight are filled, so no pixel bitmap
            // is allocated.
            BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);

            // Targets a width of 1296: 2592 wide gives ratio 2; 648 wide gives 0.5, so narrower
            // images are enlarged to 1296 too.
            float scaleRatio = options.OutWidth / 1296f;

            return this.ResizeImage(imageData, scaleRatio);
        }

        public void ResizeAndSavePhoto(string fileName, byte[] imageData, float maxWidthHeight, IEncryptionService encryptionService)
        {
            byte[] data;

            var options = new Android.Graphics.BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);

            int largestSize = Math.Max(options.OutWidth, options.OutHeight);

            // Only the longer side is checked: 4000x3000 with a limit of 1000 gives ratio 4 and a
            // 1000x750 result; images within the limit are saved as received, without re-encoding.
            if (largestSize > maxWidthHeight)
            {
                float scaleRatio = largestSize / maxWidthHeight;
                data = this.ResizeImage(imageData, scaleRatio);
            }
            else
            {
                data = imageData;
            }

            this.SaveFile(fileName, data, encryptionService);
        }

        public void SaveFile(string fileName, byte[] fileData, IEncryptionService encryptionService)
        {
            var filePath = this.FilePath(fileName);
            var directoryName = Path.GetDirectoryName(filePath);

            // Creates any missing parent folder so WriteAllBytes does not fail on a subfolder
            // path; an existing file is overwritten.
            if (null != directoryName && !Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            byte[] encryptedBytes = encryptionService.Encrypt(fileData, Key);
            File.WriteAllBytes(filePath, encryptedBytes);
        }

        public void DeleteFile(string fileName)
        {
            string filePath = this.FilePath(fileName);

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        void SaveStore()
        {
            lock (FileLock)
            {
                // Private mode replaces the file, so the whole store, not just the changed entry,
                // is written each time.
                using (var stream = _context.OpenFileOutput(SecureStorageFile, FileCreationMode.Private))
                {
                    _keyStore.Store(stream, Password);
                }
            }
        }

        public KeyValuePair<string, string> RetrieveCredentials()
        {
            var credential = GetSecureValue(CredentialsAlias);

            if (credential.IsNullOrWhiteSpace())
            {
                // Nothing stored gives a default pair whose key and value are both null.
                return new KeyValuePair<string, string>();
            }

            // Stored as "name:secret". The name is the part before the first colon and the
            // secret is everything after it.
            var split = credential.Split(new[] { ':' }, 2);

            // Example: "user:pa:ss" gives ("user", "pa:ss"); a value with no colon gives the whole
            // string as the key and a null value.
            return KeyValuePair.Create(split[0], split.Length > 1 ? split[1] : null);
        }

        string GetPersonalFolderPath(string path, string fileName)
        {
            string personalFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            // A null fileName yields the folder itself, used when clearing it.
            if (fileName == null)
            {
                return Path.Combine(personalFolderPath, path);
            }
            else
            {
                return Path.Combine(personalFolderPath, path, fileName);
            }
        }

        string GetIconFilePath(string fileName)
        {
            return GetPersonalFolderPath("icons", fileName);
        }

        public void SaveFormIcon(byte[] iconData, string fileName)
        {
            var filePath = GetIconFilePath(fileName);

            WriteToPath(iconData, filePath);
        }

        void WriteToPath(byte[] data, string filePath)
        {
            var directoryName = Path.GetDirectoryName(filePath);

            if (directoryName != null && !Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            // Writes the bytes as given, with no encryption, overwriting any existing file.
            File.WriteAllBytes(filePath, data);
        }

        public byte[] GetFormIcon(string fileName)
        {
            var filePath = GetIconFilePath(fileName);

            if (!File.Exists(filePath))
            {
                return null;
            }
            
            return File.ReadAllBytes(filePath);
        }

        public void SetSecureValue(string key, string value)
        {
            // The string is held as UTF-8 bytes in a raw secret key; setting an existing alias
            // replaces its entry.
            var secretKeyEntry = new KeyStore.SecretKeyEntry(new SecureEntry(value));

            _keyStore.SetEntry(key, secretKeyEntry, _passwordProtection);

            // Persists immediately, so each call rewrites the whole key-store file.
            SaveStore();
        }

        public string GetSecureValue(string key)
        {
            var entry = GetSecretKeyEntry(key);

            // Decodes the same UTF-8 bytes written by SetSecureValue; absent or unreadable entries
            // give null.
            return entry == null ? null : Encoding.UTF8.GetString(entry.SecretKey.GetEncoded());
        }

        public void RemoveSecureValue(string key)
        {
            // The file is rewritten only when an entry was found, so removing an unknown key
            // leaves it untouched.
            if (GetSecretKeyEntry(key) != null)
            {
                _keyStore.DeleteEntry(key);
                SaveStore();
            }
        }

        KeyStore.SecretKeyEntry GetSecretKeyEntry(string key)
        {
            try
            {
                // Gives null when the alias is absent, when its entry is not a secret-key entry,
                // or when the entry cannot be recovered with the password.
                return _keyStore.GetEntry(key, _passwordProtection) as KeyStore.SecretKeyEntry;
            }
            catch (UnrecoverableKeyException)
            {
            }

            return null;
        }

        void LoadEmptyKeyStore(char[] password)
        {
            // Calls the Java KeyStore.load(InputStream, char[]) through JNI with a null stream,
            // which initializes an empty key store instead of reading one.
            if (id_load_Ljava_io_InputStream_arrayC == IntPtr.Zero)
                id_load_Ljava_io_InputStream_arrayC = JNIEnv.GetMethodID(_keyStore.Class.Handle, "load", "(Ljava/io/InputStream;[C)V");

            IntPtr ptr_arg0 = IntPtr.Zero;
            IntPtr native_arg1 = JNIEnv.NewArray(password);
            JNIEnv.CallVoidMethod(_keyStore.Handle, id_load_Ljava_io_InputStream_arrayC, new JValue(ptr_arg0), new JValue(native_arg1));
            JNIEnv.DeleteLocalRef(ptr_arg0);
            if (password != null)
            {
                // The Java array is copied back into the managed password array before its local
                // reference is released.
                JNIEnv.CopyArray(native_arg1, password);
                JNIEnv.DeleteLocalRef(native_arg1);
            }
        }

        public string GetTextFileContents(string fileName)
        {
            var filePath = FilePath(fileName);

            // A missing file gives null.
            return File.Exists(filePath) ? File.ReadAllText(filePath) : null;
        }

        public void ReplaceTextFileContents(string fileName, string settingsText)
        {
            // Text is stored as UTF-8 bytes in the documents folder without encryption, replacing
            // any previous contents.
            WriteToPath(Encoding.UTF8.GetBytes(settingsText), FilePath(fileName));
        }

        public void SaveCustomImage(string fileName, byte[] fileData)
        {
            var filePath = GetCustomImagesPath(fileName);

            WriteToPath(fileData, filePath);
        }

        string GetCustomImagesPath(string fileName)
        {
            return GetPersonalFolderPath("customImages", fileName);
        }

        string GetCustomFolderPath()
        {
            return GetPersonalFolderPath("customImages", null);
        }

        public byte[] GetCustomImage(string fileName)
        {
            var filePath = GetCustomImagesPath(fileName);

            if (!File.Exists(filePath))
            {
                return null;
            }

            return File.ReadAllBytes(filePath);
        }

        public void ClearCustomImages()
        {
            var filePath = GetCustomFolderPath();

            if (Directory.Exists(filePath))
            {
                //delete all the files in the folder
                var files = Directory.GetFiles(filePath);

                foreach (var file in files)
                {
                    File.Delete(file);
                }
            }
        }

        public void DeleteCustomImage(string fileName)
        {
            var filePath = GetCustomImagesPath(fileName);

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Minimal ISecretKey carrying arbitrary bytes so a string can be kept as a KeyStore
        /// secret-key entry; GetEncoded returns the held array itself, not a copy.
        /// </summary>
        class SecureEntry : Java.Lang.Object, ISecretKey
        {
            readonly byte[] _bytes;

            public SecureEntry(string value)
            {
                _bytes = System.Text.Encoding.UTF8.GetBytes(value);
            }

            public byte[] GetEncoded()
            {
                return _bytes;
            }

            public string Algorithm => "RAW";
            public string Format => "RAW";
        }
    }
}
