// Stands in for the part of the Forms Android renderers that tells pages when they are shown: after each change of
// the main page, the modal stack, a navigation stack, a flyout's detail or a tab, the pages now on screen get
// Appearing and those no longer on screen Disappearing, as on a device.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms.Platform.Android
{
    internal static class PageLifecycle
    {
        static readonly ConditionalWeakTable<Page, object> Hooked = new ConditionalWeakTable<Page, object>();
        static List<Page> _shown = new List<Page>();

        internal static void Track(Application application)
        {
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    Hook(application, application.MainPage);
                }
            };
            application.ModalPushed += (sender, e) => Hook(application, e.Modal);
            application.ModalPopped += (sender, e) => Refresh(application);
            application.DescendantAdded += (sender, e) => Hook(application, e.Element);
            application.DescendantRemoved += (sender, e) => Refresh(application);
        }

        /// <summary>
        /// Follows the page and the pages inside it, then refreshes what is shown.
        /// </summary>
        static void Hook(Application application, Element element)
        {
            foreach (var page in new[] { element }.Concat(element?.Descendants() ?? Enumerable.Empty<Element>()).OfType<Page>())
            {
                if (Hooked.TryGetValue(page, out _))
                {
                    continue;
                }
                Hooked.Add(page, null);
                switch (page)
                {
                    case NavigationPage navigation:
                        navigation.Pushed += (s, a) => Hook(application, a.Page);
                        navigation.Popped += (s, a) => Refresh(application);
                        navigation.PoppedToRoot += (s, a) => Refresh(application);
                        break;
                    case FlyoutPage flyout:
                        flyout.IsPresentedChanged += (s, a) => Refresh(application);
                        flyout.PropertyChanged += (s, a) =>
                        {
                            if (a.PropertyName == nameof(FlyoutPage.Detail))
                            {
                                Hook(application, flyout.Detail);
                            }
                        };
                        break;
                    case MultiPage<Page> tabs:
                        tabs.CurrentPageChanged += (s, a) => Hook(application, tabs.CurrentPage);
                        break;
                }
            }
            Refresh(application);
        }

        /// <summary>
        /// Runs once the change that asked for it has finished, on the main thread.
        /// </summary>
        static void Refresh(Application application) => Device.BeginInvokeOnMainThread(() =>
        {
            var top = application.NavigationProxy.ModalStack.LastOrDefault() ?? application.MainPage;
            var shown = new List<Page>();
            Collect(top, shown);
            foreach (var page in _shown.Where(p => !shown.Contains(p)).Reverse())
            {
                page.SendDisappearing();
            }
            foreach (var page in shown.Where(p => !_shown.Contains(p)))
            {
                page.SendAppearing();
            }
            _shown = shown;
        });

        static void Collect(Page page, List<Page> shown)
        {
            if (page == null)
            {
                return;
            }
            shown.Add(page);
            switch (page)
            {
                case NavigationPage navigation:
                    Collect(navigation.CurrentPage, shown);
                    break;
                case FlyoutPage flyout:
                    Collect(flyout.IsPresented ? flyout.Flyout : null, shown);
                    Collect(flyout.Detail, shown);
                    break;
                case MultiPage<Page> tabs:
                    Collect(tabs.CurrentPage, shown);
                    break;
            }
        }
    }
}
