/*
 * Shows the bound NewTaskGrids as swipeable carousel pages, each rendered by a NewTaskGridView.
 * Page indicators are coloured differently for the selected and unselected pages. Each time the
 * page appears, it checks the database for a record left mid-edit. It reopens that record in a
 * modal FormPage, unless a page for the same record is already on the modal stack.
 */
using System.Linq;
using PanCardView;
using PanCardView.Controls;
using Roam.Styles;
using Xamarin.Forms;
using Roam.Utils;
using Roam.Data.Model;

namespace Roam.View.Pages.NewTask
{
    public class NewTaskPage : BasePageWithHeader<NewTaskPageModel>
    {
        protected override Xamarin.Forms.View GetContentView()
        {
            var cardView = new PanCardView.CarouselView
            {
                BackgroundColor = Carousel.BackgroundColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(() => new NewTaskGridView())
            }.Bind(PanCardView.CarouselView.ItemsSourceProperty, nameof(NewTaskPageModel.NewTaskGrids));

            // The two indicator styles differ only in background colour.
            var selectedStyle = new Style(typeof(Frame))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = BackgroundColorProperty,
                        Value = Carousel.SelectedItemColour
                    }
                }
            };

            var unselectedStyle = new Style(typeof(Frame))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = BackgroundColorProperty,
                        Value = Carousel.UnselectedItemColour
                    }
                }
            };

            cardView.Children.Add(new IndicatorsControl()
            {
                SelectedIndicatorStyle = selectedStyle,
                UnselectedIndicatorStyle = unselectedStyle
            });

            return cardView;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // LoadCurrentlyEditedRecord is async void, so OnAppearing returns before any modal
            // push completes.
            LoadCurrentlyEditedRecord();
        }

        /// <summary>
        /// True if a form page for this record is already open, which prevents pushing a duplicate.
        /// </summary>
        private bool FormIsInModalStack(AlvovexRecord record)
        {
            // Matching is by record Id rather than by reference, so a page holding another copy of
            // the same record also counts.
            return Navigation.ModalStack.OfType<FormPage>().Any(fp => fp.Model.RecordData.Id == record.Id);
        }

        /// <summary>
        /// Reopens the record left mid-edit each time this page appears, without animation.
        /// </summary>
        private async void LoadCurrentlyEditedRecord()
        {
            // A null result means no record is in progress, and nothing is opened.
            var record = App.DB.GetCurrentlyEditedRecord();
            if (record != null && !FormIsInModalStack(record))
            {
                await Navigation.PushModalAsync(new FormPage(record.Form, record), false);
            }
        }
    }
}
