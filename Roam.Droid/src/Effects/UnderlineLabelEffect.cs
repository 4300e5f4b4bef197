/*
 * Draws an underline under a Forms label on Android by setting the underline bit in the native
 * view's paint flags. The bit is set on attach and again after Text or FormattedText changes, and
 * cleared on detach. Any exception, such as a control that is not a TextView, is caught and
 * written to the console.
 */
using System;
using Android.Graphics;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ResolutionGroupName("SELDATIX")]
[assembly: Xamarin.Forms.ExportEffect(typeof(Roam.Droid.Effects.UnderlineLabelEffect), nameof(Roam.Droid.Effects.UnderlineLabelEffect))]

namespace Roam.Droid.Effects
{
	public class UnderlineLabelEffect : PlatformEffect
	{
		protected override void OnAttached()
		{
			SetUnderline(true);
		}

		protected override void OnDetached()
		{
			SetUnderline(false);
		}

		protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
		{
			base.OnElementPropertyChanged(args);
			if (args.PropertyName == Xamarin.Forms.Label.TextProperty.PropertyName || args.PropertyName == Xamarin.Forms.Label.FormattedTextProperty.PropertyName)
			{
				SetUnderline(true);
			}
		}

		private void SetUnderline(bool underlined)
		{
			try
			{
				var label = (global::Android.Widget.TextView)Control;
				if (underlined)
				{
					label.PaintFlags |= PaintFlags.UnderlineText;
				}
				else
				{ 
					// Clears only the underline bit and keeps every other paint flag the view
					// already has.
					label.PaintFlags &= ~PaintFlags.UnderlineText;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Cannot underline Label. Error: {0}", ex.Message);
			}
		}
	}
}
