/*
 * Extension methods on strings for blank checks, case-insensitive comparison, Base64 decoding, URL
 * and colour parsing, and picking a file icon. Wherever HasValue is used, null, empty and
 * whitespace-only text are treated alike. Both extension checks go through the private Extension
 * helper, which lower-cases the result so matching ignores case.
 */
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace Roam.Utils
{
    public static class StringExtensions
    {
        /// <summary>
        /// Entries are lowercase with the leading dot, the form Extension returns; Contains
        /// compares exactly, so a new entry must follow that form.
        /// </summary>
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".heic", ".webp" };

        public static bool HasValue(this string value)
        {
            // Null, "" and "   " all give false; as an extension method it can be called on a null
            // reference without throwing.
            return !string.IsNullOrWhiteSpace(value);
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static bool CaseInsensitiveEquals(this string value, string other)
        {
            // Two nulls are equal, null and a string are not; comparison is by character code with
            // no culture rules.
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A null value contains nothing.
        /// </summary>
        public static bool CaseInsensitiveContains(this string value, string part)
        {
            return value != null && part != null && value.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// A blank value gives null rather than an empty array.
        /// </summary>
        public static byte[] FromBase64ToByteArray(this string value)
        {
            // Whitespace-only input also gives null; non-blank text that is not valid Base64 makes
            // Convert.FromBase64String throw FormatException.
            return value.HasValue() ? Convert.FromBase64String(value) : null;
        }

        /// <summary>
        /// The server sends the text "null" for unset settings; it is read as empty.
        /// </summary>
        public static string TreatLiteralNullAsEmpty(this string value)
        {
            // Only the exact lowercase text matches: "NULL" or " null" come back unchanged, and a
            // real null stays null.
            return value == "null" ? string.Empty : value;
        }

        /// <summary>
        /// Only absolute http and https addresses count.
        /// </summary>
        public static bool IsValidUrl(this string value)
        {
            // A relative path fails TryCreate, and an absolute ftp address parses but fails the
            // scheme check.
            return Uri.TryCreate(value, UriKind.Absolute, out var uri)
                   && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Reads a hex colour code such as "#016BFF".
        /// </summary>
        public static Color ToColor(this string hexColor)
        {
            return Color.FromHex(hexColor);
        }

        public static string DefaultIfEmpty(this string value, string defaultValue)
        {
            return value.HasValue() ? value : defaultValue;
        }

        public static bool HasImageExtension(this string fileName)
        {
            // "Photo.JPG" matches because Extension gives ".jpg"; a blank name gives an empty
            // string, which is not in the list.
            return ImageExtensions.Contains(Extension(fileName));
        }

        /// <summary>
        /// The icon shown for a file that has no thumbnail, chosen by its extension.
        /// </summary>
        public static ImageSource FileTypeThumbnail(this string fileName)
        {
            // Image types are caught here first so they share one icon; the switch below sees only
            // other extensions.
            if (fileName.HasImageExtension())
            {
                return ResourceImage.FileTypeImage;
            }

            // Only the last extension counts, lower-cased: "Backup.TAR.GZ" gives ".gz" and the
            // compressed icon.
            switch (Extension(fileName))
            {
                case ".zip":
                case ".rar":
                case ".7z":
                case ".gz":
                case ".tar":
                    return ResourceImage.FileTypeCompressed;
                case ".xls":
                case ".xlsx":
                case ".csv":
                    return ResourceImage.FileTypeExcel;
                case ".htm":
                case ".html":
                    return ResourceImage.FileTypeHtml;
                case ".mp4":
                case ".mov":
                case ".avi":
                case ".wmv":
                case ".mkv":
                    return ResourceImage.FileTypeMovie;
                case ".mp3":
                case ".wav":
                case ".m4a":
                case ".aac":
                    return ResourceImage.FileTypeMusic;
                case ".pdf":
                    return ResourceImage.FileTypePdf;
                case ".ppt":
                case ".pptx":
                    return ResourceImage.FileTypePowerPoint;
                case ".txt":
                case ".log":
                case ".rtf":
                    return ResourceImage.FileTypeText;
                case ".doc":
                case ".docx":
                    return ResourceImage.FileTypeWord;
                default:
                    return ResourceImage.FileTypeDefault;
            }
        }

        private static string Extension(string fileName)
        {
            // GetExtension keeps the dot and gives "" when there is none, e.g. for "notes"; the
            // blank check keeps a null name away from ToLowerInvariant.
            return fileName.HasValue() ? Path.GetExtension(fileName).ToLowerInvariant() : string.Empty;
        }
    }
}
