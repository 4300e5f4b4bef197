using System;
using System.Linq;
using Roam.Utils.PhotoAnnotation.EditorPage;
using SkiaSharp;
using Xamarin.Forms;

namespace Roam.Utils.PhotoAnnotation
{
    /// <summary>
    /// Shows the annotation editor as a modal page over the app and hands the annotated photo to whoever opened it.
    /// Android's back button closes it without saving.
    /// </summary>
    public class ImageEditor
    {
        private ImageEditorPage _page;
        private Action<byte[]> _onSaved;

        private ImageEditor()
        {
            MessagingCenter.Subscribe<Application>(this, "PhotoAnnotationAndroidBackButton", sender => SetImage(null));
        }

        public static ImageEditor Instance { get; } = new ImageEditor();

        public static bool IsOpened => Instance._page != null;

        private static INavigation Navigation => Application.Current.MainPage.Navigation;

        /// <summary>
        /// Opens the editor on the photo; onSaved gets the annotated photo as JPEG when the user saves. Data that is
        /// not an image opens nothing.
        /// </summary>
        public void Open(byte[] photo, Action<byte[]> onSaved)
        {
            _onSaved = onSaved;
            SetImage(SKBitmap.Decode(photo));
        }

        /// <summary>
        /// A bitmap opens the editor on it; null closes the editor. The page calls this with null when it disappears,
        /// after it has been closed here.
        /// </summary>
        public void SetImage(SKBitmap bitmap)
        {
            var page = _page;
            _page = bitmap == null ? null : new ImageEditorPage(bitmap);
            if (page != null)
            {
                page.Dispose();
                if (Navigation.ModalStack.LastOrDefault() == page)
                {
                    Navigation.PopModalAsync();
                }
            }
            if (_page != null)
            {
                Navigation.PushModalAsync(_page);
            }
        }

        internal void Save(byte[] jpeg)
        {
            _onSaved?.Invoke(jpeg);
            SetImage(null);
        }
    }
}
