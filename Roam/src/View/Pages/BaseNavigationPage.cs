/*
 * Lays out a page as a header row sized to fit, above a content row that fills the rest. The page
 * follows whichever BaseNavigationModel is its binding context and rebuilds the whole NavBar when
 * PageTitle, BackButton or ActionButtons is reported changed.
 */
using System.ComponentModel;
using System.Linq;
using Roam.Utils;
using Roam.View.Controls;
using Roam.View.Pages.Fields;
using Xamarin.Forms;

namespace Roam.View.Pages
{
    /// <summary>
    /// A page with a NavBar header built from its BaseNavigationModel above PageView. The header
    /// is rebuilt whenever the model's title or buttons change.
    /// </summary>
    public abstract class BaseNavigationPage : BaseContentPage
    {
        private readonly ContentView _header = new ContentView();
        private BaseNavigationModel _model;

        protected BaseNavigationPage()
        {
            // The system navigation bar is hidden because the NavBar takes its place.
            NavigationPage.SetHasNavigationBar(this, false);
            // PageView is called from this base constructor, before the derived constructor body
            // has run.
            Content = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                Children =
                {
                    _header,
                    PageView().SetGridRow(1)
                }
            };
        }

        protected abstract Xamarin.Forms.View PageView();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Unhooking the previous model stops its changes from redrawing this page's header.
            if (_model != null)
                _model.PropertyChanged -= ModelPropertyChanged;
            _model = BindingContext as BaseNavigationModel;
            if (_model != null)
                _model.PropertyChanged += ModelPropertyChanged;

            // This also runs when the context is not a BaseNavigationModel, which empties the
            // header.
            UpdateHeader();
        }

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BaseNavigationModel.PageTitle)
                || e.PropertyName == nameof(BaseNavigationModel.BackButton)
                || e.PropertyName == nameof(BaseNavigationModel.ActionButtons))
            {
                UpdateHeader();
            }
        }

        private void UpdateHeader()
        {
            if (_model == null)
            {
                _header.Content = null;
                return;
            }

            // With no back button, a null icon and a null command are passed on to NavBar.
            var navBar = new NavBar(_model.PageTitle, _model.BackButton?.Icon, _model.BackButton?.Command, Color.White, 12);
            // A null ActionButtons list counts as no buttons.
            foreach (var actionButton in _model.ActionButtons ?? Enumerable.Empty<ActionButton>())
            {
                navBar.AddActionButton(actionButton.Icon, actionButton.Command, actionButton.IconSize);
            }

            _header.Content = navBar;
        }
    }
}
