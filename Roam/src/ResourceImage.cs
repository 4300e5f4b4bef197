/*
 * Gathers shared image sources so that pages can reuse them; most are loaded from bundled image
 * files by file name.
 */
using Xamarin.Forms;

namespace Roam
{
    public static class ResourceImage
    {
        /// <summary>
        /// Not assigned in this class, so it is null until other code sets it.
        /// </summary>
        public static ImageSource Logo;

        /// <summary>
        /// Static field initialisers run once, the first time the class is used, and the same
        /// instances are shared afterwards.
        /// </summary>
        public static ImageSource Tick = ImageSource.FromFile("tick.png");
        public static ImageSource NoTick = ImageSource.FromFile("no_tick.png");
        public static ImageSource Empty = ImageSource.FromFile("empty.png");

        /// <summary>
        /// File-type icons, one per document category, with a default icon for types without their
        /// own.
        /// </summary>
        public static ImageSource FileTypeDefault = ImageSource.FromFile("filetype_default.png");
        public static ImageSource FileTypeCompressed = ImageSource.FromFile("filetype_compressed.png");
        public static ImageSource FileTypeExcel = ImageSource.FromFile("filetype_excel.png");
        public static ImageSource FileTypeHtml = ImageSource.FromFile("filetype_html.png");
        public static ImageSource FileTypeImage = ImageSource.FromFile("filetype_image.png");
        public static ImageSource FileTypeMovie = ImageSource.FromFile("filetype_movie.png");
        public static ImageSource FileTypeMusic = ImageSource.FromFile("filetype_music.png");
        public static ImageSource FileTypePdf = ImageSource.FromFile("filetype_pdf.png");
        public static ImageSource FileTypePowerPoint = ImageSource.FromFile("filetype_powerpoint.png");
        public static ImageSource FileTypeText = ImageSource.FromFile("filetype_text.png");
        public static ImageSource FileTypeWord = ImageSource.FromFile("filetype_word.png");
    }
}
