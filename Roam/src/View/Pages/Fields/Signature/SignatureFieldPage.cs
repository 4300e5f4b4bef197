/*
 * Modal page for drawing a signature: a nav bar sits above a SignaturePadView that fills the rest
 * of a two-row grid. The owner sets OnSave and OnClear before showing the page. The close button
 * exports the drawing as JPEG bytes on a white background, passes them to OnSave and pops the
 * page. The clear button awaits OnClear, which in SignatureFieldModel confirms the clear, deletes
 * the file and pops the page itself.
 */
using System.Threading.Tasks;
using Roam.View.Controls;
using Roam.Styles;
using SignaturePad.Forms;
using Xamarin.Forms;
using Roam.Utils;
using System.IO;
using System;

namespace Roam.View.Pages.Fields.Signature
{
    public class SignatureFieldPage : BaseContentPage
    {
        /// <summary>
        /// This field is kept so that GetSignatureBytes can read the pad after layout has been
        /// built.
        /// </summary>
        private SignaturePadView _signatureView;
        private Func<Task> _onClear;
        private Action<byte[]> _onSave;

        public Func<Task> OnClear
        {
            get { return _onClear; }
            set
            {
                if (Equals(OnClear, value)) return;
                _onClear = value;
                OnPropertyChanged();
            }
        }

        public Action<byte[]> OnSave
        {
            get { return _onSave; }
            set
            {
                if (Equals(OnSave, value)) return;
                _onSave = value;
                OnPropertyChanged();
            }
        }

        public SignatureFieldPage()
        {
            InitialiseLayout();
        }

        private void InitialiseLayout()
        {
            var grid = new Grid
            {
                BackgroundColor = Palette.Common.OffWhite,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        // Row 0 sizes to the nav bar, and row 1 takes the remaining height for the
                        // pad.
                        Height = GridLength.Auto
                    },
                    new RowDefinition
                    {
                        Height = GridLength.Star
                    }
                },

                Children =
                {
                    NavBar(),
                    SignatureView().SetGridRow(1)
                }
            };

            Content = grid;
        }

        private NavBar NavBar()
        {
            var closeCommand = new DebouncedCommand(Close);
            var clearCommand = new DebouncedCommand(Clear);
            // The clear command is passed to the NavBar constructor, and close is added as a
            // separate action button.
            var navbar = new NavBar(null, "\uE912", clearCommand, Color.White, 12);

            navbar.AddActionButton("\uE925", closeCommand, 32);

            return navbar;
        }

        /// <summary>
        /// With no OnClear handler nothing happens and the page stays open. Otherwise tcs completes
        /// only after the handler finishes.
        /// </summary>
        private async void Clear(TaskCompletionSource<bool> tcs)
        {
            if (OnClear != null)
            {
                await OnClear();
            }

            tcs.SetResult(true);
        }

        private SignaturePadView SignatureView()
        {
            _signatureView = new SignaturePadView()
            {
                Margin = new Thickness(0, 2, 0, 0),
                CaptionText = "",
                ClearText = AppResources.Clear,
            };

            return _signatureView;
        }

        /// <summary>
        /// The finally completes tcs even when export, OnSave or the pop throws, so the debounced
        /// command is released.
        /// </summary>
        private async void Close(TaskCompletionSource<bool> tcs)
        {
            try
            {
                if (OnSave != null)
                {
                    var signatureBytes = await GetSignatureBytes();
                    OnSave(signatureBytes);
                }

                await Navigation.PopModalAsync(true);
            }
            finally
            {
                tcs.SetResult(true);
            }
        }

        /// <summary>
        /// A white background is set because JPEG has no transparency. When the pad returns no
        /// stream this returns null, which SetSignature ignores.
        /// </summary>
        private async Task<byte[]> GetSignatureBytes()
        {
            var options = new ImageConstructionSettings
            {
                BackgroundColor = Color.White
            };

            using (var signatureStream = await _signatureView.GetImageStreamAsync(SignatureImageFormat.Jpeg, options))
            {
                using (var memoryStream = new MemoryStream())
                {
                    if (signatureStream == null) return null;

                    await signatureStream.CopyToAsync(memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }
    }
}
