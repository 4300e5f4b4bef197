/*
 * Builds the form cell for a signature field: a name label and a signature preview, both placed
 * inside a MultiControlFieldContainer and bound to a SignatureFieldModel that BindToModel sets.
 * The preview stacks two views toggled by whether the model's Signature is set. The stored image
 * is bound through IsNotNullConverter, and a placeholder line is bound through IsNullConverter.
 * Tapping the container runs the model's SignCommand. The container's validation display follows
 * the model's ShouldDisplayAsInvalid, ValidationMessage and IsInvalid properties.
 */
using Roam.Data.Model;
using Roam.Styles;
using Roam.Utils;
using Roam.ValueConverters;
using Roam.View.Controls;
using Roam.View.Pages.Fields.Signature;
using Xamarin.Forms;
using Roam.Font;
using Roam.View.Cells;

namespace Roam.View.Pages.Fields.Signature
{
    public class SignatureFieldContent : ContentView
    {
        public SignatureFieldContent(bool isElementEditable, bool hasRequiredIndicator = true)
        {
            // The label's BindingContext is bound to this view's, so the label follows whatever
            // model BindToModel assigns and reads FieldName from it.
            var label = new Label
            {
                FontFamily = RobotoFont.Regular,
                FontSize = 14,
            }
            .Bind(BindingContextProperty, nameof(BindingContext), source: this)
            .Bind(Label.TextProperty, nameof(BaseFieldModel.FieldName));

            // The stack binds its context to this view as well, so the Signature bindings on both
            // children resolve against the current model.
            var signatureView = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    SignatureView(),
                    SignaturePlaceholderView()
                }
            }.Bind(BindingContextProperty, nameof(BindingContext), source: this);

            // The container is this view's Content, so its bindings and the tap recognizer's
            // SignCommand binding resolve against the same model.
            var multiControlFieldContainer = new MultiControlFieldContainer(label, signatureView, isElementEditable, hasRequiredIndicator)
            {
                GestureRecognizers = {
                    new TapGestureRecognizer()
                        .Bind(TapGestureRecognizer.CommandProperty, nameof(SignatureFieldModel.SignCommand)),
                }
            }
            .Bind(MultiControlFieldContainer.ShowValidationErrorProperty, nameof(SignatureFieldModel.ShouldDisplayAsInvalid))
            .Bind(MultiControlFieldContainer.ValidationErrorMessageProperty, nameof(SignatureFieldModel.ValidationMessage))
            .Bind(MultiControlFieldContainer.ShowRequiredIndicatorProperty, nameof(SignatureFieldModel.IsInvalid));

            this.Content = multiControlFieldContainer;
        }

        /// <summary>
        /// Until this is called the bindings have no source, and the cell shows no name, image or
        /// placeholder state.
        /// </summary>
        public void BindToModel(SignatureFieldModel model)
        {
            BindingContext = model;
        }

        private static Image SignatureView()
        {
            // InputTransparent lets taps on the image fall through to the container's tap
            // recognizer. AspectFit keeps the whole signature inside the 140-unit height.
            var signatureView = new Image()
            {
                InputTransparent = true,
                Aspect = Aspect.AspectFit,
                HeightRequest = 140
            };
            // The image source is read through the path Signature.FullImageSource, and the image
            // is hidden while Signature is null.
            return signatureView
                .Bind(Image.SourceProperty, $"{nameof(SignatureFieldModel.Signature)}.{nameof(FileAttachment.FullImageSource)}")
                .Bind(IsVisibleProperty, nameof(SignatureFieldModel.Signature), converter: new IsNotNullConverter());
        }

        private static Grid SignaturePlaceholderView()
        {
            // This 60-unit placeholder has an end-aligned icon over a 2-unit line along the
            // bottom, and it shows only while no signature exists.
            var grid = new Grid()
            {
                HeightRequest = 60,
                Children =
                {
                    new IconLabel
                    {
                        Text = "\uE917",
                        TextColor = Palette.Common.OffWhite,
                        FontSize = 50,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                    },
                    new BoxView
                    {
                        BackgroundColor = Palette.Common.OffWhite,
                        HeightRequest = 2,
                        VerticalOptions = LayoutOptions.End
                    }
                }
            };

            return grid
                .Bind(IsVisibleProperty, nameof(SignatureFieldModel.Signature), converter: new IsNullConverter());
        }
    }
}
