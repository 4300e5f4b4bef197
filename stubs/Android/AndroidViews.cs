// Stands in for Android.Views, Android.Widget, Android.Text and Android.Resource (Mono.Android): a window whose decor view
// holds the content view, sized to the screen, and the TextView and Button widgets with their text and paint
// flags. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android
{
    public static class Resource
    {
        public static class Id
        {
            public const int Content = 0x01020002;
        }

        public static class Drawable
        {
            public const int IcDialogInfo = 0x0108009b;
        }
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 128,
        TurnScreenOn = 2097152
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        /// <summary>
        /// Raised after a layout pass; nothing is laid out on this host.
        /// </summary>
        public event EventHandler GlobalLayout;
    }

    public class View : Java.Lang.Object
    {
        ViewTreeObserver _viewTreeObserver;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>
        /// Starts at 0 here, so FindViewById(0) matches any view whose id was never set, whereas an
        /// Android view without an id reports -1 (NO_ID).
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Settable here and never changed by any layout, unlike Android, where a view's height is
        /// read-only and set by layout.
        /// </summary>
        public int Height { get; set; }

        internal ViewGroup Parent { get; set; }

        public View RootView => Parent?.RootView ?? this;

        public ViewTreeObserver ViewTreeObserver => RootView == this ? _viewTreeObserver ??= new ViewTreeObserver() : RootView.ViewTreeObserver;

        public virtual View FindViewById(int id) => Id == id ? this : null;
    }

    public class ViewGroup : View
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        /// <summary>
        /// A child that already has a parent is added here anyway, unlike Android, which throws
        /// IllegalStateException for such a child.
        /// </summary>
        public void AddView(View child)
        {
            child.Parent = this;
            _children.Add(child);
        }

        public override View FindViewById(int id) => base.FindViewById(id) ?? _children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);

        public virtual void ChildDrawableStateChanged(View child)
        {
        }
    }

    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            var screenHeight = context.Resources.DisplayMetrics.HeightPixels;
            var decorView = new ViewGroup(context) { Height = screenHeight };
            decorView.AddView(new ViewGroup(context) { Id = Android.Resource.Id.Content, Height = screenHeight });
            DecorView = decorView;
        }

        public View DecorView { get; }

        public WindowManagerFlags Flags { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
    }
}

namespace Android.Text
{
    /// <summary>
    /// Named by a using only.
    /// </summary>
    public static class TextUtils
    {
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        public Android.Graphics.PaintFlags PaintFlags { get; set; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }
}
