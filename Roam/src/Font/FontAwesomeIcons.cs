/*
 * Single-character string constants named for icons. Unlike those in Icons, these values are not
 * in sequence.
 */
namespace Roam.Font
{
    public static class FontAwesomeIcons
    {
        public const string Walkthrough = "\uF889";
        public const string Camera = "\uF030";
        public const string Gallery = "\uF302";
        public const string Files = "\uF0C5";
        public const string DownArrow = "\uF107"; // down-arrow
        public const string Items = "\uF0AE"; // checkbox
        public const string CirclePlus = "\uF055";
        public const string LocationMap = "\uf5a0";
        public const string QRCode = "\uF029";
        public const string FileSearch = "\uF865";
        public const string ArrowRightLong = "\uF178";
        public const string Bell = "\uF0F3";
    }
}
