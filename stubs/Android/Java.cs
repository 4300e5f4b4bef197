// Stands in for the Java runtime classes the head calls through Mono.Android: Java.Lang.Object and Class,
// Java.Util.Locale (the machine's culture), Java.IO.IOException, Java.Security.KeyStore (entries kept in the
// stream it is given) and Javax.Crypto.ISecretKey.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Android.Runtime;

namespace Java.Lang
{
    public class Object
    {
        IntPtr _handle;

        /// <summary>
        /// The JNI reference that JNIEnv resolves back to this object.
        /// </summary>
        public IntPtr Handle => _handle == IntPtr.Zero ? _handle = JNIEnv.NewRef(this) : _handle;

        public Class Class => new Class(GetType());
    }

    public class Class : Object
    {
        public Class(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }
}

namespace Java.Lang.Reflect
{
    /// <summary>
    /// Named by an alias in the head only.
    /// </summary>
    public static class Array
    {
    }
}

namespace Java.IO
{
    public class IOException : System.IO.IOException
    {
        public IOException(string message) : base(message)
        {
        }
    }
}

namespace Java.Util
{
    /// <summary>
    /// The default locale is the culture the process runs under.
    /// </summary>
    public class Locale : Java.Lang.Object
    {
        Locale(string language, string country)
        {
            Language = language;
            Country = country;
        }

        public static Locale Default
        {
            get
            {
                var parts = CultureInfo.CurrentCulture.Name.Split('-');
                var country = parts.Length > 1 && parts[^1].All(char.IsUpper) ? parts[^1] : "";
                return new Locale(parts[0], country);
            }
        }

        public string Language { get; }

        public string Country { get; }

        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
    }
}

namespace Java.Security
{
    public interface IKey
    {
        string Algorithm { get; }

        string Format { get; }

        byte[] GetEncoded();
    }

    public class UnrecoverableKeyException : Exception
    {
        public UnrecoverableKeyException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Secret entries are sealed with AES-GCM under a key derived from their protection password; the
    /// stream as a whole carries an HMAC keyed with the store password.
    /// </summary>
    public class KeyStore : Java.Lang.Object
    {
        const string Magic = "RoamKeyStore1";
        readonly Dictionary<string, byte[]> _sealedEntries = new Dictionary<string, byte[]>();
        bool _loaded;

        KeyStore()
        {
        }

        public static string DefaultType => "BKS";

        /// <summary>
        /// The type is ignored, so any name gives the same kind of store, unlike Java's
        /// getInstance, which throws KeyStoreException for a type it does not know.
        /// </summary>
        public static KeyStore GetInstance(string type) => new KeyStore();

        public void Load(Stream stream, char[] password)
        {
            _sealedEntries.Clear();
            if (stream != null)
            {
                var content = new MemoryStream();
                stream.CopyTo(content);
                var bytes = content.ToArray();
                // A null password counts here as an empty one, and the HMAC is still checked,
                // whereas Java's keystores skip the integrity check when the password is null.
                if (bytes.Length < 32 || !HmacFor(bytes[..^32], password).SequenceEqual(bytes[^32..]))
                {
                    throw new Java.IO.IOException("Keystore was tampered with, or password was incorrect");
                }
                using var reader = new BinaryReader(new MemoryStream(bytes, 0, bytes.Length - 32));
                if (reader.ReadString() != Magic)
                {
                    throw new Java.IO.IOException("Invalid keystore format");
                }
                for (var count = reader.ReadInt32(); count > 0; count--)
                {
                    _sealedEntries[reader.ReadString()] = reader.ReadBytes(reader.ReadInt32());
                }
            }
            _loaded = true;
        }

        public void Store(Stream stream, char[] password)
        {
            CheckLoaded();
            var content = new MemoryStream();
            using (var writer = new BinaryWriter(content, Encoding.UTF8, true))
            {
                writer.Write(Magic);
                writer.Write(_sealedEntries.Count);
                foreach (var entry in _sealedEntries)
                {
                    writer.Write(entry.Key);
                    writer.Write(entry.Value.Length);
                    writer.Write(entry.Value);
                }
            }
            var bytes = content.ToArray();
            stream.Write(bytes);
            stream.Write(HmacFor(bytes, password));
        }

        public void SetEntry(string alias, IEntry entry, IProtectionParameter protParam)
        {
            CheckLoaded();
            // Only secret key entries are accepted, and any other entry fails this cast with
            // InvalidCastException, whereas Java's KeyStore also holds private key and trusted
            // certificate entries.
            var key = ((SecretKeyEntry)entry).SecretKey;
            var plain = Encoding.UTF8.GetBytes(key.Algorithm + "\n" + key.Format + "\n" + Convert.ToBase64String(key.GetEncoded()));
            var salt = RandomNumberGenerator.GetBytes(16);
            var nonce = RandomNumberGenerator.GetBytes(12);
            var tag = new byte[16];
            var cipher = new byte[plain.Length];
            using (var aes = new AesGcm(EntryKey(protParam, salt), 16))
            {
                aes.Encrypt(nonce, plain, cipher, tag);
            }
            _sealedEntries[alias] = salt.Concat(nonce).Concat(tag).Concat(cipher).ToArray();
        }

        public IEntry GetEntry(string alias, IProtectionParameter protParam)
        {
            CheckLoaded();
            if (!_sealedEntries.TryGetValue(alias, out var sealedEntry))
            {
                return null;
            }
            var plain = new byte[sealedEntry.Length - 44];
            try
            {
                using var aes = new AesGcm(EntryKey(protParam, sealedEntry[..16]), 16);
                aes.Decrypt(sealedEntry[16..28], sealedEntry[44..], sealedEntry[28..44], plain);
            }
            catch (CryptographicException)
            {
                throw new UnrecoverableKeyException("Cannot recover the entry " + alias);
            }
            var parts = Encoding.UTF8.GetString(plain).Split('\n');
            return new SecretKeyEntry(new StoredSecretKey(parts[0], parts[1], Convert.FromBase64String(parts[2])));
        }

        public void DeleteEntry(string alias)
        {
            CheckLoaded();
            _sealedEntries.Remove(alias);
        }

        void CheckLoaded()
        {
            // Throws InvalidOperationException here, where Java's KeyStore methods throw
            // KeyStoreException on a store that was never loaded.
            if (!_loaded)
            {
                throw new InvalidOperationException("Uninitialized keystore");
            }
        }

        static byte[] EntryKey(IProtectionParameter protParam, byte[] salt)
        {
            var password = Encoding.UTF8.GetBytes(((PasswordProtection)protParam).GetPassword());
            return Rfc2898DeriveBytes.Pbkdf2(password, salt, 10000, HashAlgorithmName.SHA256, 32);
        }

        static byte[] HmacFor(byte[] content, char[] password) =>
            HMACSHA256.HashData(Encoding.UTF8.GetBytes(password ?? System.Array.Empty<char>()), content);

        public interface IEntry
        {
        }

        public interface IProtectionParameter
        {
        }

        public class PasswordProtection : Java.Lang.Object, IProtectionParameter
        {
            readonly char[] _password;

            public PasswordProtection(char[] password)
            {
                _password = password;
            }

            public char[] GetPassword() => _password;
        }

        public class SecretKeyEntry : Java.Lang.Object, IEntry
        {
            public SecretKeyEntry(Javax.Crypto.ISecretKey secretKey)
            {
                SecretKey = secretKey;
            }

            public Javax.Crypto.ISecretKey SecretKey { get; }
        }

        class StoredSecretKey : Java.Lang.Object, Javax.Crypto.ISecretKey
        {
            readonly byte[] _encoded;

            public StoredSecretKey(string algorithm, string format, byte[] encoded)
            {
                Algorithm = algorithm;
                Format = format;
                _encoded = encoded;
            }

            public string Algorithm { get; }

            public string Format { get; }

            public byte[] GetEncoded() => _encoded;
        }
    }
}

namespace Javax.Crypto
{
    public interface ISecretKey : Java.Security.IKey
    {
    }
}
