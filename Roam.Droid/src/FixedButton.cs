/*
 * Xamarin.Forms button renderer that reassigns the native control's text to its own value whenever
 * a child's drawable state changes.
 */
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

namespace Roam.Droid
{
    public class FixedButton : ButtonRenderer
    {
        public FixedButton(Context context) : base(context)
        {
        }

        public override void ChildDrawableStateChanged(Android.Views.View child)
        {
            base.ChildDrawableStateChanged(child);
            // Setting Text to itself re-applies it to the native view after each state change.
            Control.Text = Control.Text;
        }
    }
}
