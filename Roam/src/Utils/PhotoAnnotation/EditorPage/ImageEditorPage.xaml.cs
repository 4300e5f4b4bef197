/*
 * Shows a photo annotation editor: the bitmap constructor builds a view model, binds the page to
 * it and places its canvas at column 0, row 0 of the host; touches go to the view model.
 */
using Roam.Utils.PhotoAnnotation.TouchTracking;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Roam.Utils.PhotoAnnotation.EditorPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class ImageEditorPage : ContentPage
    {
        readonly ImageEditorViewModel viewModel;

        /// <summary>
        /// Creates no view model, so the canvas host stays empty.
        /// </summary>
        public ImageEditorPage ()
        {
            InitializeComponent ();
        }

        internal ImageEditorPage (SKBitmap bitmap)
        {
            this.InitializeComponent ();

            this.viewModel = new ImageEditorViewModel (bitmap);

            this.BindingContext = this.viewModel;

            this.canvasMainViewHost.Children.Add (this.viewModel.mainCanvas, 0, 0);
        }

        protected override void OnDisappearing()
        {
            // Clears the shared editor's image whenever the page leaves view.
            ImageEditor.Instance.SetImage(null);

            base.OnDisappearing();
        }

        void TouchEffect_TouchAction (object sender, TouchActionEventArgs args)
        {
            this.viewModel.OnTouchEffectTouchAction (sender, args);
        }

        internal void Dispose ()
        {
            this.viewModel.Dispose ();
        }
    }
}
