// Stand-in for Android's android.view.Window, WindowManager.LayoutParams, WindowFeatures and GravityFlags (plain window state).
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using AndroidStandIn;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, FillHorizontal = 7, CenterVertical = 16, Center = 17,
        Top = 48, Bottom = 80, FillVertical = 112, Fill = 119
    }

    // Title is no Android feature; IDA.5 names it, so it is kept as a feature that does nothing.
    public enum WindowFeatures { NoTitle = 1, LeftIcon = 3, RightIcon = 4, Title = 100 }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
        public int X { get; set; }
        public int Y { get; set; }
        public GravityFlags Gravity { get; set; }
        public float Alpha { get; set; } = 1;
    }

    public class Window : Java.Lang.Object
    {
        readonly HashSet<WindowFeatures> features = new HashSet<WindowFeatures>();

        /// <summary>
        /// The decor view is created and attached as soon as the window is built, whereas Android
        /// creates it on demand and attaches it only when the window is added.
        /// </summary>
        public Window(Context context)
        {
            Context = context;
            DecorView = new FrameLayout(context) { ownerWindow = this };
            DecorView.DispatchAttached();
        }

        public Context Context { get; }
        public View DecorView { get; }
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();
        internal readonly Dictionary<WindowFeatures, int> FeatureDrawables = new Dictionary<WindowFeatures, int>();

        // An activity's own window fills the screen; a dialog's floats unless its theme says otherwise.
        internal bool Floating = true;
        public bool IsFloating => Floating && !(Context is Activity a && ReferenceEquals(a.Window, this));
        public bool IsActive => ReferenceEquals(Host.Current?.Window, this) || Host.Dialogs.Exists(d => ReferenceEquals(d.Window, this) && d.Visible);

        public void SetLayout(int width, int height)
        {
            Attributes.Width = width;
            Attributes.Height = height;
            DecorView.RequestLayout();
        }

        public void SetGravity(GravityFlags gravity)
        {
            Attributes.Gravity = gravity;
            DecorView.RequestLayout();
        }

        public void SetBackgroundDrawable(Drawable drawable) => DecorView.SetBackgroundDrawable(drawable);
        public void SetBackgroundDrawableResource(int resId) => DecorView.SetBackgroundResource(resId);

        /// <summary>
        /// Always accepts and returns true, even after content is set, where Android throws
        /// AndroidRuntimeException.
        /// </summary>
        public bool RequestFeature(WindowFeatures featureId)
        {
            features.Add(featureId);
            return true;
        }

        public bool HasFeature(WindowFeatures feature) => features.Contains(feature);
        public void SetFeatureDrawableResource(WindowFeatures featureId, int resId) => FeatureDrawables[featureId] = resId;
    }
}
