/*
 * Builds a scrolling page that lists the binding context's FileAttachments and shows a "no
 * records" label whenever DisplayFooter is true. The page's own DeleteAttachmentCommand is bound
 * to the context property of the same name, and each attachment row is built by
 * AttachmentsFieldContent from that command. Rows receive whatever command value the page holds at
 * the moment the row is created.
 */
namespace Roam.View.Pages.Questions.Attachments
{
    using Data.Model.Templates;
    using Font;
    using System.Windows.Input;
    using View.Controls;
    using View.Pages.Fields.Attachments;
    using Xamarin.Forms;
    using Utils;

    public class AttachmentsPage<TDataModel> : BaseNavigationPage
        where TDataModel : TemplateBasedDataModel, new()
    {
        public static BindableProperty DeleteAttachmentCommandProperty = BindableProperty.Create(nameof(DeleteAttachmentCommand), typeof(ICommand), typeof(AttachmentsPage<TDataModel>), default(ICommand), BindingMode.OneWay);

        public ICommand DeleteAttachmentCommand
        {
            get => (ICommand)GetValue(DeleteAttachmentCommandProperty);
            set
            {
                // Returning early on an equal value avoids setting the bindable property again and
                // raising a redundant change notification.
                if (Equals(DeleteAttachmentCommand, value))
                {
                    return;
                }

                SetValue(DeleteAttachmentCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public AttachmentsPage()
        {
            // Binds by string name to the binding context, so the page model must expose a
            // property called DeleteAttachmentCommand.
            this.Bind(DeleteAttachmentCommandProperty, "DeleteAttachmentCommand");
        }

        protected override View PageView()
        {
            var scrollView = new ScrollView();

            scrollView.Content = new StackLayout
            {
                Children = {
                    new AttachmentsView { ItemTemplate = new DataTemplate(GetItemTemplate) }
                        .Bind(AttachmentsView.ItemsSourceProperty, nameof(AttachmentsPageModel<TDataModel>.FileAttachments))
                        .Bind(AttachmentsView.SelectedCommandProperty, nameof(AttachmentsPageModel<TDataModel>.AttachmentSelectedCommand)),
                    new Label {
                        Margin = new Thickness(20, 10, 0, 0),
                        FontSize = 16,
                        FontFamily = RobotoFont.Light,
                        Text = AppResources.NoRecordsToDisplay,
                    }
                    .Bind(VisualElement.IsVisibleProperty, nameof(AttachmentsPageModel<TDataModel>.DisplayFooter))
                },
            };

            return scrollView;
        }

        /// <summary>
        /// The DataTemplate calls this once for each row it creates, so every row gets the page's
        /// current delete command.
        /// </summary>
        private View GetItemTemplate()
        {
            return AttachmentsFieldContent.GetAttachmentsTemplate(DeleteAttachmentCommand);
        }
    }
}
