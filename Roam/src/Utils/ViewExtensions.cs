using System;
using System.Windows.Input;
using Autofac;
using Roam.View.Controls;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Roam.Utils
{
    /// <summary>
    /// Helpers for building views in code; the fluent ones return the view they were called on.
    /// </summary>
    public static class ViewExtensions
    {
        public static T Bind<T>(this T bindable, BindableProperty property, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, object source = null) where T : BindableObject
        {
            bindable.SetBinding(property, new Binding(path, mode, converter, source: source));
            return bindable;
        }

        public static T SetGridRow<T>(this T bindable, int row) where T : BindableObject
        {
            Grid.SetRow(bindable, row);
            return bindable;
        }

        public static T SetGridColumn<T>(this T bindable, int column) where T : BindableObject
        {
            Grid.SetColumn(bindable, column);
            return bindable;
        }

        public static T SetGridRowSpan<T>(this T bindable, int rowSpan) where T : BindableObject
        {
            Grid.SetRowSpan(bindable, rowSpan);
            return bindable;
        }

        public static T SetGridColumnSpan<T>(this T bindable, int columnSpan) where T : BindableObject
        {
            Grid.SetColumnSpan(bindable, columnSpan);
            return bindable;
        }

        public static T Apply<T>(this T bindable, Action<T> action) where T : BindableObject
        {
            action(bindable);
            return bindable;
        }

        /// <summary>
        /// A property with the same name, type, default value and binding mode, declared on
        /// TDeclaring, so a view can pass a container's property straight through.
        /// </summary>
        public static BindableProperty Copy<TDeclaring>(this BindableProperty property)
        {
            return BindableProperty.Create(property.PropertyName, property.ReturnType, typeof(TDeclaring),
                property.DefaultValue, property.DefaultBindingMode);
        }

        public static void AddButton(this StackLayout stackLayout, ICommand command, string text, string fontFamily)
        {
            stackLayout.Children.Add(new Button { Command = command, Text = text, FontFamily = fontFamily });
        }

        /// <summary>
        /// Inserts an icon-font button at position index; a null size or colour keeps the
        /// button's own.
        /// </summary>
        public static Button AddIconButton(this StackLayout stackLayout, string icon, int index, double? size, Color? color)
        {
            var button = new IconButton { Text = icon };
            if (size.HasValue)
            {
                button.FontSize = size.Value;
            }
            if (color.HasValue)
            {
                button.TextColor = color.Value;
            }

            stackLayout.Children.Insert(index, button);
            return button;
        }

        public static void SetUseIosSafeArea(this Xamarin.Forms.Page page, bool useSafeArea)
        {
            page.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(useSafeArea);
        }

        public static void Execute(this ICommand command)
        {
            command.Execute(null);
        }

        /// <summary>
        /// Resolves the page's model from the container and makes it the binding context.
        /// </summary>
        public static TModel BindModel<TModel>(this Xamarin.Forms.Page page)
        {
            var model = App.IocContainer.Resolve<TModel>();
            page.BindingContext = model;
            return model;
        }
    }
}
