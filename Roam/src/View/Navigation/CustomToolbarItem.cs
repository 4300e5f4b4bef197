using System.Windows.Input;
using Xamarin.Forms;

namespace Roam.View.Navigation
{
    /// <summary>
    /// A button in a page header: a Font Awesome glyph and the command run on a tap. The header
    /// gives it the page model as binding context, so OnTapCommand can be bound.
    /// </summary>
    public class CustomToolbarItem : BindableObject
    {
        public static readonly BindableProperty OnTapCommandProperty =
            BindableProperty.Create(nameof(OnTapCommand), typeof(ICommand), typeof(CustomToolbarItem));

        public ICommand OnTapCommand
        {
            get => (ICommand)GetValue(OnTapCommandProperty);
            set => SetValue(OnTapCommandProperty, value);
        }

        public string Icon { get; set; }
    }
}
