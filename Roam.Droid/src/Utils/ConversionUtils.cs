using System;
using Android.Content;

namespace Roam.Droid.Utils
{
    public static class ConversionUtils
    {
        /// <summary>
        /// Converts density-independent pixels to the screen's pixels, rounded to the nearest one.
        /// </summary>
        public static int DpToPixel(Context context, int dp)
        {
            return (int)Math.Round(dp * context.Resources.DisplayMetrics.Density);
        }
    }
}
