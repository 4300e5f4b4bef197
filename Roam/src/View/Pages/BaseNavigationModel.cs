/*
 * Holds the header state of a navigation page: the title, the back button and the action buttons.
 * Each raises PropertyChanged only when its value really changes.
 */
using System.Collections.Generic;
using Roam.View.Pages.Fields;

namespace Roam.View.Pages
{
    /// <summary>
    /// Base of the models shown by a BaseNavigationPage, which builds its header from these
    /// properties.
    /// </summary>
    public abstract class BaseNavigationModel : BaseModel
    {
        private string _pageTitle;
        private ActionButton _backButton;
        private IEnumerable<ActionButton> _actionButtons;

        public string PageTitle
        {
            get => _pageTitle;
            set
            {
                if (_pageTitle == value) return;
                _pageTitle = value;
                OnPropertyChanged();
            }
        }

        public ActionButton BackButton
        {
            get => _backButton;
            set
            {
                // ActionButton has no Equals of its own, so only a different instance counts as a
                // change.
                if (Equals(_backButton, value)) return;
                _backButton = value;
                OnPropertyChanged();
            }
        }

        public IEnumerable<ActionButton> ActionButtons
        {
            get => _actionButtons;
            set
            {
                // This is also compared by reference, so changing the items of the same sequence
                // raises nothing; assign a new sequence to refresh the header.
                if (Equals(_actionButtons, value)) return;
                _actionButtons = value;
                OnPropertyChanged();
            }
        }
    }
}
