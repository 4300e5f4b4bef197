/*
 * Lays out one child per item through BindableLayout in a wrapping row; ItemsSource and
 * ItemTemplate are passed straight into BindableLayout. Each child gets a tap recognizer as it is
 * added, so children made for later items respond too.
 */
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace Roam.View.Controls
{
    /// <summary>
    /// A wrapping row of attachment views, one per item of ItemsSource. Tapping one runs
    /// SelectedCommand with its item.
    /// </summary>
    public class AttachmentsView : FlexLayout
    {
        /// <summary>
        /// The callback copies each new value, null included, into BindableLayout, which builds the
        /// children.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(AttachmentsView),
                propertyChanged: (bindable, oldValue, newValue) => BindableLayout.SetItemsSource((AttachmentsView)bindable, (IEnumerable)newValue));

        public static readonly BindableProperty SelectedCommandProperty =
            BindableProperty.Create(nameof(SelectedCommand), typeof(ICommand), typeof(AttachmentsView));

        public AttachmentsView()
        {
            Direction = FlexDirection.Row;
            Wrap = FlexWrap.Wrap;
            ChildAdded += (sender, args) =>
            {
                // The cast assumes every child, including template output, is a View.
                var view = (Xamarin.Forms.View)args.Element;
                // SelectedCommand is read at tap time, so a command bound later still works and
                // none means nothing happens; the argument is the child's BindingContext, which
                // BindableLayout sets to its item.
                view.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => SelectedCommand?.Execute(view.BindingContext))
                });
            };
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public ICommand SelectedCommand
        {
            get => (ICommand)GetValue(SelectedCommandProperty);
            set => SetValue(SelectedCommandProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => BindableLayout.GetItemTemplate(this);
            set => BindableLayout.SetItemTemplate(this, value);
        }
    }
}
