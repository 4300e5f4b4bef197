using Roam.Font;

namespace Roam.Styles
{
    /// <summary>
    /// Glyphs of the icon font under the names the question views use.
    /// </summary>
    public static class Symbols
    {
        public const string ic_notifications = Icons.Alert;
        public const string ic_comment = Icons.Comment;
        public const string ic_open_with = Icons.Open;
        public const string ic_attach_file = Icons.File;
    }
}
