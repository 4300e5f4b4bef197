/*
 * Builds an attachments form field: a label, an optional row of camera, photo-picker and
 * feature-flagged file-picker buttons, a flexible list of attachment thumbnails, an empty-state
 * message and a loading overlay, all wrapped in a container that shows validation text and the
 * required marker. The owner drives everything through bindable properties. Attachments feeds the
 * thumbnails, the command properties receive taps, and ShowNoAttachmentsMessage,
 * AttachmentMaxReached and IsBusy toggle which parts are visible. The field-level controls use
 * this instance as their BindingContext, while each thumbnail binds to its own FileAttachment
 * item. The control only displays this state and never assigns these properties itself.
 */
using Plugin.Media;
using Roam.Data.Model;
using Roam.Features;
using Roam.Font;
using Roam.Styles;
using Roam.Utils;
using Roam.ValueConverters;
using Roam.View.Controls;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace Roam.View.Pages.Fields.Attachments
{
    public class AttachmentsFieldContent : BaseFieldContent
    {
        /// <summary>
        /// DisplayValue has a plain setter, with no equality check and no explicit
        /// OnPropertyChanged, so it relies only on the notification SetValue raises. Nothing in
        /// this class binds to it.
        /// </summary>
        public static BindableProperty DisplayValueProperty = BindableProperty.Create("DisplayValue", typeof(string), typeof(AttachmentsFieldContent), null, BindingMode.OneWay);

        public string DisplayValue
        {
            get => (string)GetValue(DisplayValueProperty);
            set => SetValue(DisplayValueProperty, value);
        }

        /// <summary>
        /// Bound to the thumbnail view's ItemsSource in the constructor. The item template's
        /// bindings (ThumbnailImageSource, FileName, IsOnline) have no explicit source, so they
        /// expect each item's context to be a FileAttachment.
        /// </summary>
        public static BindableProperty AttachmentsProperty = BindableProperty.Create(nameof(Attachments), typeof(ObservableCollection<FileAttachment>),
            typeof(AttachmentsFieldContent), null, BindingMode.OneWay);

        public ObservableCollection<FileAttachment> Attachments
        {
            get => (ObservableCollection<FileAttachment>)GetValue(AttachmentsProperty);
            set
            {
                // Bindings and styles set the value through SetValue directly and skip this CLR
                // setter, so this check runs only when code assigns the property.
                if (object.Equals(Attachments, value))
                    return;

                SetValue(AttachmentsProperty, value);
                OnPropertyChanged(nameof(Attachments));
            }
        }

        /// <summary>
        /// Bound to the thumbnail view's SelectedCommand. When and with what parameter it runs is
        /// decided by AttachmentsView.
        /// </summary>
        public static BindableProperty AttachmentSelectedCommandProperty = BindableProperty.Create(nameof(AttachmentSelectedCommand), typeof(ICommand),
            typeof(AttachmentsFieldContent), null, BindingMode.OneWay);

        public ICommand AttachmentSelectedCommand
        {
            get => (ICommand)GetValue(AttachmentSelectedCommandProperty);
            set
            {
                // For commands, object.Equals compares references unless the command type
                // overrides Equals, so assigning the same instance again raises no extra
                // notification.
                if (object.Equals(AttachmentSelectedCommand, value))
                    return;

                SetValue(AttachmentSelectedCommandProperty, value);
                OnPropertyChanged(nameof(AttachmentSelectedCommand));
            }
        }

        /// <summary>
        /// Read by GetItemTemplate as each thumbnail is built and handed to that thumbnail's delete
        /// tap recognizer. The trailing null arguments leave the validation, change and coercion
        /// callbacks unset, the same as the shorter Create calls around it.
        /// </summary>
        public static BindableProperty DeleteAttachmentCommandProperty = BindableProperty.Create(nameof(DeleteAttachmentCommand), typeof(ICommand), typeof(AttachmentsFieldContent), null,
            BindingMode.OneWay, null, null, null, null, null);

        public ICommand DeleteAttachmentCommand
        {
            get => (ICommand)GetValue(DeleteAttachmentCommandProperty);
            set
            {
                if (object.Equals(DeleteAttachmentCommand, value))
                    return;

                SetValue(DeleteAttachmentCommandProperty, value);
                OnPropertyChanged(nameof(DeleteAttachmentCommand));
            }
        }

        /// <summary>
        /// TakePhotoCommand, PickPhotosCommand and PickFilesCommand are bound only to buttons in
        /// ButtonsGrid, and that grid exists only when the field is built as editable. On a
        /// read-only field these values reach no control.
        /// </summary>
        public static BindableProperty TakePhotoCommandProperty = BindableProperty.Create(nameof(TakePhotoCommand), typeof(ICommand), typeof(AttachmentsFieldContent), null, BindingMode.OneWay);

        public ICommand TakePhotoCommand
        {
            get => (ICommand)GetValue(TakePhotoCommandProperty);
            set
            {
                if (object.Equals(TakePhotoCommand, value))
                    return;

                SetValue(TakePhotoCommandProperty, value);
                OnPropertyChanged(nameof(TakePhotoCommand));
            }
        }


        public static BindableProperty PickPhotosCommandProperty = BindableProperty.Create(nameof(PickPhotosCommand), typeof(ICommand), typeof(AttachmentsFieldContent), null, BindingMode.OneWay);

        public ICommand PickPhotosCommand
        {
            get => (ICommand)GetValue(PickPhotosCommandProperty);
            set
            {
                if (object.Equals(PickPhotosCommand, value))
                    return;

                SetValue(PickPhotosCommandProperty, value);
                OnPropertyChanged(nameof(PickPhotosCommand));
            }
        }

        public static BindableProperty PickFilesCommandProperty = BindableProperty.Create(nameof(PickFilesCommand), typeof(ICommand), typeof(AttachmentsFieldContent), null, BindingMode.OneWay);

        public ICommand PickFilesCommand
        {
            get => (ICommand)GetValue(PickFilesCommandProperty);
            set
            {
                if (object.Equals(PickFilesCommand, value))
                    return;

                SetValue(PickFilesCommandProperty, value);
                OnPropertyChanged(nameof(PickFilesCommand));
            }
        }

        /// <summary>
        /// The default is passed as null, which BindableProperty replaces with default(bool) for a
        /// value type. The getter's cast therefore yields false before the first set instead of
        /// failing. The same holds for the other two bool properties.
        /// </summary>
        public static BindableProperty ShowNoAttachmentsMessageProperty = BindableProperty.Create(nameof(ShowNoAttachmentsMessage), typeof(bool), typeof(AttachmentsFieldContent), null, BindingMode.OneWay);

        public bool ShowNoAttachmentsMessage
        {
            get => (bool)GetValue(ShowNoAttachmentsMessageProperty);
            set
            {
                // Same as above: only direct assignments pass through this comparison.
                if ((bool)GetValue(ShowNoAttachmentsMessageProperty) == value)
                    return;
                SetValue(ShowNoAttachmentsMessageProperty, value);
                OnPropertyChanged(nameof(ShowNoAttachmentsMessage));
            }
        }

        /// <summary>
        /// True shows the red limit message in place of the text about the maximum count. The two
        /// labels share one grid cell and read this flag in opposite ways, one directly and one
        /// through InverseBoolConverter.
        /// </summary>
        public static BindableProperty AttachmentMaxReachedProperty = BindableProperty.Create(nameof(AttachmentMaxReached), typeof(bool), typeof(AttachmentsFieldContent), null, BindingMode.OneWay);

        public bool AttachmentMaxReached
        {
            get => (bool)GetValue(AttachmentMaxReachedProperty);
            set
            {
                if ((bool)GetValue(AttachmentMaxReachedProperty) == value)
                    return;
                SetValue(AttachmentMaxReachedProperty, value);
                OnPropertyChanged(nameof(AttachmentMaxReached));
            }
        }

        /// <summary>
        /// Controls the semi-transparent loading overlay the constructor lays over the whole field
        /// body, not over the label.
        /// </summary>
        public static BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(AttachmentsFieldContent), null, BindingMode.OneWay);

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set
            {
                if ((bool)GetValue(IsBusyProperty) == value)
                    return;
                SetValue(IsBusyProperty, value);
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// hasRequiredIndicator goes straight to MultiControlFieldContainer. isElementEditable both
        /// decides whether the button grid is built and is passed on to the container.
        /// </summary>
        public AttachmentsFieldContent(bool isElementEditable, bool hasRequiredIndicator = true)
        {
            var label = new Label
            {
                BindingContext = this,
                FontFamily = RobotoFont.Regular,
                FontSize = 14
            }.Bind(Label.TextProperty, nameof(LabelText));

            // Each item view is created by GetItemTemplate, so an item's delete command is the one
            // set on this field when that item appears. FlexJustify.End packs the thumbnails
            // toward the end of each line.
            var attachmentsView = new AttachmentsView()
            {
                BindingContext = this,
                ItemTemplate = new DataTemplate(GetItemTemplate),
                JustifyContent = FlexJustify.End,
                Padding = new Thickness(0, 1)
            }.Bind(AttachmentsView.ItemsSourceProperty, nameof(Attachments))
            .Bind(AttachmentsView.SelectedCommandProperty, nameof(AttachmentSelectedCommand));

            // The wrapper's HeightRequest follows the laid-out Height of the thumbnail view. The
            // binding's source is that view rather than this field, so the stack resizes whenever
            // the thumbnails are laid out again.
            var attachmentsStackView = new StackLayout
            {
                Children =
                {
                    attachmentsView
                }
            }.Bind(VisualElement.HeightRequestProperty, nameof(AttachmentsView.Height), source: attachmentsView);

            // The text is formatted once with a count of 0 and never shows the real count.
            // Visibility depends only on ShowNoAttachmentsMessage, which the owner must keep in
            // step with Attachments, because this class does not react to changes in the
            // collection.
            var noAttachmentsLabel = new Label
            {
                BindingContext = this,
                Margin = new Thickness(20, 10, 0, 0),
                FontSize = 16,
                FontFamily = RobotoFont.Light,
                Text = string.Format(AppResources.FilesAttached, 0)
            }.Bind(VisualElement.IsVisibleProperty, nameof(ShowNoAttachmentsMessage));

            // From top to bottom: the buttons (editable fields only), the thumbnails, then the
            // empty-state label.
            var stackLayout = new StackLayout();

            // The take, pick and limit rows appear only for editable elements; read-only fields
            // show just the thumbnails and the empty-state label.
            if (isElementEditable)
            {
                var buttonsGrid = ButtonsGrid();

                stackLayout.Children.Add(buttonsGrid);
            }

            stackLayout.Children.Add(attachmentsStackView);
            stackLayout.Children.Add(noAttachmentsLabel);

            // The overlay shares cell (0,0) with the content and is added after it, so it covers
            // the content while IsBusy is true; opacity 0.7 keeps the content faintly visible
            // beneath.
            var layout = new Grid()
            {
                Children =
                {
                    stackLayout.SetGridColumn(0).SetGridRow(0),
                    new ActivityViewControl(AppResources.Loading){
                        BindingContext = this,
                        Opacity = 0.7
                    }
                    .SetGridColumn(0)
                    .SetGridRow(0)
                    .Bind(VisualElement.IsVisibleProperty, nameof(IsBusy))
                }
            };

            // LabelText, ShowValidationError, ValidationErrorMessage and ShowRequiredIndicator
            // come from the base field content; the container handles the label, validation text
            // and required marker.
            Content = new MultiControlFieldContainer(label, layout, isElementEditable, hasRequiredIndicator)
            {
                BindingContext = this
            }.Bind(MultiControlFieldContainer.ShowValidationErrorProperty, nameof(ShowValidationError))
            .Bind(MultiControlFieldContainer.ValidationErrorMessageProperty, nameof(ValidationErrorMessage))
            .Bind(MultiControlFieldContainer.ShowRequiredIndicatorProperty, nameof(ShowRequiredIndicator));
        }

        /// <summary>
        /// Invoked once per item as its view is created, so each item holds the
        /// DeleteAttachmentCommand set at that moment. Set the command before Attachments is
        /// filled; replacing it later does not reach items already shown.
        /// </summary>
        private Xamarin.Forms.View GetItemTemplate()
        {
            return GetAttachmentsTemplate(DeleteAttachmentCommand);
        }

        /// <summary>
        /// Static and taking the command as a parameter, so the item view can be built without an
        /// instance of this field.
        /// </summary>
        public static Xamarin.Forms.View GetAttachmentsTemplate(ICommand deleteAttachmentCommand)
        {
            // Each attachment gets a fixed 100 by 150 cell. Row 0 holds the 95 by 95 thumbnail
            // with the delete control on top, and row 1 holds the file name. Both rows are Auto,
            // so each takes only the height its content needs.
            var attachmentsLayout = new Grid
            {
                Margin = new Thickness(5, 10),
                HeightRequest = 150,
                WidthRequest = 100,
                RowDefinitions =
                {
                    new RowDefinition() { Height = GridLength.Auto },
                    new RowDefinition() { Height = GridLength.Auto }
                }
            };

            // No Source or BindingContext is set here, so the binding resolves against whichever
            // FileAttachment the items view assigns to this item.
            var image = new Xamarin.Forms.Image
            {
                Aspect = Aspect.AspectFit,
                Margin = 5,
                HeightRequest = 95,
                WidthRequest = 95,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start
            }.Bind(Xamarin.Forms.Image.SourceProperty, nameof(FileAttachment.ThumbnailImageSource));

            attachmentsLayout.Children.Add(image, 0, 0);

            // The command is captured when the template runs. The parameter binding with path "."
            // passes the item's own BindingContext, the FileAttachment, so the command receives
            // the tapped attachment. Visibility comes from IsOnline through InverseBoolConverter.
            var deleteControl = new DeleteControl()
            {
                GestureRecognizers =
                            {
                                new TapGestureRecognizer()
                                {
                                    Command = deleteAttachmentCommand
                                }.Bind(TapGestureRecognizer.CommandParameterProperty, ".")
                            }
            }.Bind(VisualElement.IsVisibleProperty, nameof(FileAttachment.IsOnline), BindingMode.OneWay, new InverseBoolConverter());

            // Added after the image into the same cell (0,0), so it is drawn over the thumbnail.
            attachmentsLayout.Children.Add(deleteControl, 0, 0);

            // The name strip's visibility comes from FileName through IsNotNullConverter. Long
            // names stop after two lines and are truncated at the tail.
            var attachmentFileNameContainer = new ContentView
            {
                BackgroundColor = Palette.Common.OffWhite,
                Padding = 5,
                Content = new Label
                {
                    FontSize = 12,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2,
                }.Bind(Label.TextProperty, nameof(FileAttachment.FileName))
            }.Bind(VisualElement.IsVisibleProperty, nameof(FileAttachment.FileName), BindingMode.OneWay, new IsNotNullConverter());

            // Row 1 lies under the thumbnail row, in the item grid's only column.
            attachmentsLayout.Children.Add(attachmentFileNameContainer, 0, 1);

            return attachmentsLayout;
        }

        private Grid ButtonsGrid()
        {
            // Read once when the buttons are built; a change to the feature flag takes effect only
            // for fields created afterwards.
            bool attachNonImageFilesEnabled = Feature.IsEnabled<AttachNonImageFilesFeature>();

            // Row 0 holds the messages and row 1 the buttons. With equal Star widths each button
            // gets the same share: halves without the files feature, thirds with it.
            var takePhotoFilesGrid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition() { Height = GridLength.Auto },
                    new RowDefinition() { Height = GridLength.Auto }
                },
                ColumnDefinitions = !attachNonImageFilesEnabled ?
                new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                } :
                new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            // Formatted once with AttachmentsFieldModel.MaxLocalAttachments, so the text reflects
            // the limit as it stood when the field was created.
            var filesInfoMessage = new Label()
            {
                BindingContext = this,
                Text = string.Format(AppResources.FilesInfo, AttachmentsFieldModel.MaxLocalAttachments),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 5),
            }.Bind(VisualElement.IsVisibleProperty, nameof(AttachmentMaxReached), converter: new InverseBoolConverter());

            var noAttachmentsAvailableMessage = new Label()
            {
                BindingContext = this,
                Text = AppResources.FilesLimitReached,
                TextColor = Xamarin.Forms.Color.Red,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 5),
            }.Bind(VisualElement.IsVisibleProperty, nameof(AttachmentMaxReached));

            takePhotoFilesGrid.Children.Add(filesInfoMessage, 0, 0);
            // The span must match the column count chosen above (3 with the files feature, 2
            // without), or the message would not stretch across every button.
            filesInfoMessage.SetGridColumnSpan(attachNonImageFilesEnabled ? 3 : 2);

            // Both messages sit in cell (0,0). Their opposite visibility bindings on
            // AttachmentMaxReached make them swap places in the same spot.
            takePhotoFilesGrid.Children.Add(noAttachmentsAvailableMessage, 0, 0);
            noAttachmentsAvailableMessage.SetGridColumnSpan(attachNonImageFilesEnabled ? 3 : 2);

            // The initial IsEnabled comes from the CrossMedia camera check made while the grid is
            // built. The Command binding is added after this initializer runs.
            var takePhotoButton = new ExtendedButton()
            {
                BindingContext = this,
                FontFamily = FontAwesome.Light,
                Text = "\uF030",
                FontSize = 24,
                Style = ButtonStyles.DefaultEnabledStyle,
                IsEnabled = CrossMedia.Current.IsCameraAvailable,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            }.Bind(Button.CommandProperty, nameof(TakePhotoCommand));

            // Button.Command drives IsEnabled from CanExecute, so these triggers switch between
            // the enabled and disabled styles as the command's state changes, not only for the
            // initial value.
            takePhotoButton.Triggers.Add(GetEnabledStyleTrigger());
            takePhotoButton.Triggers.Add(GetDisabledStyleTrigger());

            takePhotoFilesGrid.Children.Add(takePhotoButton, 0, 1);

            // Follows the same pattern as the camera button, with the initial state taken from
            // IsPickPhotoSupported, and sits in column 1.
            var pickPhotoButton = new ExtendedButton()
            {
                BindingContext = this,
                FontFamily = FontAwesome.Light,
                Text = "\uF302",
                FontSize = 24,
                Style = ButtonStyles.DefaultEnabledStyle,
                IsEnabled = CrossMedia.Current.IsPickPhotoSupported,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            }.Bind(Button.CommandProperty, nameof(PickPhotosCommand));

            pickPhotoButton.Triggers.Add(GetEnabledStyleTrigger());
            pickPhotoButton.Triggers.Add(GetDisabledStyleTrigger());

            takePhotoFilesGrid.Children.Add(pickPhotoButton, 1, 1);

            if (attachNonImageFilesEnabled)
            {
                // This button has no device capability check, so only its bound command affects
                // whether it is enabled.
                var pickFilesButton = new ExtendedButton()
                {
                    BindingContext = this,
                    FontFamily = FontAwesome.Light,
                    Text = "\uF0C5",
                    FontSize = 24,
                    Style = ButtonStyles.DefaultEnabledStyle,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                }.Bind(Button.CommandProperty, nameof(PickFilesCommand));

                pickFilesButton.Triggers.Add(GetEnabledStyleTrigger());
                pickFilesButton.Triggers.Add(GetDisabledStyleTrigger());

                // Column 2 exists only in the three-column layout chosen at the top, which is why
                // this button is created inside the same flag check.
                takePhotoFilesGrid.Children.Add(pickFilesButton, 2, 1);
            }

            return takePhotoFilesGrid;
        }

        /// <summary>
        /// A new trigger is built for each button, since the same Trigger instance is not shared
        /// between several elements.
        /// </summary>
        private Trigger GetDisabledStyleTrigger()
        {
            // IsEnabledProperty and StyleProperty are inherited static properties. The trigger
            // applies them to the button that owns it, not to this field.
            var disabledTrigger = new Trigger(typeof(Button))
            {
                Property = IsEnabledProperty,
                Value = false
            };

            // While the button is disabled, this setter applies DefaultDisabledStyle. When
            // IsEnabled turns true again, the trigger stops matching and its setter is undone.
            var disabledSetter = new Setter()
            {
                Property = StyleProperty,
                Value = ButtonStyles.DefaultDisabledStyle
            };

            disabledTrigger.Setters.Add(disabledSetter);
            return disabledTrigger;
        }

        private Trigger GetEnabledStyleTrigger()
        {
            // Paired with the disabled trigger so that each IsEnabled value has its own style
            // setter, and the enabled look is set explicitly whenever IsEnabled becomes true.
            var enabledTrigger = new Trigger(typeof(Button))
            {
                Property = IsEnabledProperty,
                Value = true
            };

            var enabledSetter = new Setter()
            {
                Property = StyleProperty,
                Value = ButtonStyles.DefaultEnabledStyle
            };

            enabledTrigger.Setters.Add(enabledSetter);
            return enabledTrigger;
        }
    }
}
