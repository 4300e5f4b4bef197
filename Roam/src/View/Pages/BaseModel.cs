using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Roam.View.Pages
{
    /// <summary>
    /// Base of the page models. The page that shows the model calls OnAppearing and sets
    /// LocalNavigation each time it appears.
    /// </summary>
    public abstract class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The navigation of the page showing this model, so pushes stay inside its tab.
        /// </summary>
        public INavigation LocalNavigation { get; set; }

        public virtual void OnAppearing()
        {
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
