// Stands in for Xamarin.Forms.Platform.Android: FormsAppCompatActivity handing the activity lifecycle to the
// Forms application (start, sleep, resume, back), ButtonRenderer and PlatformEffect, and Forms.Init, which sets up
// the headless Forms platform of HeadlessPlatform.cs; pages are told when they are shown by PageLifecycle.cs.
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResourcesProvider>();
            DependencyService.Register<IDeserializer, HeadlessDeserializer>();
            Registrar.RegisterAll(Array.Empty<Type>());
            Dialogs.Subscribe();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Application _application;
        bool _wasStopped;

        public static int ToolbarResource { get; set; }

        public static int TabLayoutResource { get; set; }

        protected void LoadApplication(Application application)
        {
            _application = application;
            Dialogs.EnablePlatform(application);
            application.DescendantAdded += (sender, e) => Dialogs.EnablePlatform(e.Element);
            application.ModalPushing += (sender, e) => Dialogs.EnablePlatform(e.Modal);
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage))
                {
                    Dialogs.EnablePlatform(application);
                }
            };
            PageLifecycle.Track(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_wasStopped)
            {
                _application?.SendResume();
            }
            else
            {
                _application?.SendStart();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            _wasStopped = true;
            _application?.SendSleep();
        }

        /// <summary>
        /// The top modal page handles back first, and is popped when it does not; with no modal page the main
        /// page handles it, and only when it does not does the activity.
        /// </summary>
        public override void OnBackPressed()
        {
            var modal = _application?.MainPage?.Navigation.ModalStack.LastOrDefault();
            if ((modal ?? _application?.MainPage)?.SendBackButtonPressed() == true)
            {
                return;
            }
            if (modal != null)
            {
                _application.MainPage.Navigation.PopModalAsync();
                return;
            }
            base.OnBackPressed();
        }
    }

    public class ButtonRenderer : global::Android.Views.ViewGroup
    {
        public ButtonRenderer(Context context) : base(context)
        {
            Control = new global::Android.Widget.Button(context);
            AddView(Control);
        }

        protected global::Android.Widget.Button Control { get; }
    }

    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View>
    {
    }
}
