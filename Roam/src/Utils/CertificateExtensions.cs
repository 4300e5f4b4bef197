using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Roam.Utils
{
    /// <summary>
    /// A pinned key is the base64 SHA-256 hash of the certificate's SubjectPublicKeyInfo, the
    /// form the server sends in its pinnedKeys setting.
    /// </summary>
    public static class CertificateExtensions
    {
        public static string GetX509v2PinnedKey(this X509Certificate2 certificate)
        {
            using (var sha256 = SHA256.Create())
            {
                return Convert.ToBase64String(sha256.ComputeHash(certificate.PublicKey.ExportSubjectPublicKeyInfo()));
            }
        }

        public static string GetX509v3PinnedKey(this X509Certificate certificate)
        {
            using (var certificate2 = new X509Certificate2(certificate))
            {
                return certificate2.GetX509v2PinnedKey();
            }
        }
    }
}
