// Stand-in for Android's android.widget.SearchView, SeekBar, PopupWindow, Toast and OverScroller (plain state and events).
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using AndroidStandIn;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class SearchView : LinearLayout
    {
        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; Query = query; }
            public bool Handled { get; set; }
            public string Query { get; }
        }

        internal string QueryHint;

        public SearchView(Context context) : base(context)
        {
            minH = (int)(48 * Host.Density);
            Focusable = true;
        }

        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        public string Query { get; private set; } = "";

        public void SetQueryHint(string hint) => QueryHint = hint;

        // Submitting a query that is not blank raises QueryTextSubmit, as the keyboard's search key does.
        public void SetQuery(string query, bool submit)
        {
            Query = query ?? "";
            Invalidate();
            if (submit && Query.Trim().Length > 0)
                QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(true, Query));
        }
    }

    public class SeekBar : View
    {
        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser) { SeekBar = seekBar; Progress = progress; FromUser = fromUser; }
            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }

        public class StartTrackingTouchEventArgs : EventArgs
        {
            public StartTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }
            public SeekBar SeekBar { get; }
        }

        public class StopTrackingTouchEventArgs : EventArgs
        {
            public StopTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }
            public SeekBar SeekBar { get; }
        }

        int max = 100, progress;

        public SeekBar(Context context) : base(context)
        {
            minH = (int)(32 * Host.Density);
            Focusable = true;
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;
        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

        public int Max
        {
            get => max;
            set
            {
                max = Math.Max(0, value);
                if (progress > max)
                    SetProgress(max, false);
            }
        }

        public int Progress { get => progress; set => SetProgress(value, false); }

        void SetProgress(int value, bool fromUser)
        {
            value = Math.Max(0, Math.Min(max, value));
            if (value == progress)
                return;
            progress = value;
            Invalidate();
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, value, fromUser));
        }

        // The thumb follows the finger across the width: start tracking, progress from the user, stop tracking.
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!Enabled)
                return false;
            var action = e.ActionMasked;
            if (action == MotionEventActions.Down)
                StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this));
            if (action == MotionEventActions.Down || action == MotionEventActions.Move || action == MotionEventActions.Up)
            {
                int track = Math.Max(1, Width - padL - padR);
                SetProgress((int)Math.Round((e.GetX() - padL) * max / track), true);
            }
            if (action == MotionEventActions.Up || action == MotionEventActions.Cancel)
                StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
            return true;
        }
    }

    // A window of its own over the others (registered in Host.Popups while showing) at a screen position and size.
    public class PopupWindow : Java.Lang.Object
    {
        View contentView;
        internal int X, Y;

        public PopupWindow(View contentView, int width, int height)
        {
            this.contentView = contentView;
            Width = width;
            Height = height;
        }

        public View ContentView
        {
            get => contentView;
            set
            {
                if (IsShowing)
                    return;
                contentView = value;
            }
        }

        public int Width { get; set; }
        public int Height { get; set; }
        public bool IsShowing { get; private set; }
        public bool Focusable { get; set; }
        public bool Touchable { get; set; } = true;
        public bool OutsideTouchable { get; set; }
        /// <summary>
        /// Starts false here, whereas Android reports true for apps targeting Honeycomb or later
        /// until it is set.
        /// </summary>
        public bool SplitTouchEnabled { get; set; }
        internal Drawable Background;

        public void SetBackgroundDrawable(Drawable background) => Background = background;

        // No gravity places the popup's top left at (x, y) of the screen; other gravities place it in the screen by gravity and offset.
        public void ShowAtLocation(View parent, GravityFlags gravity, int x, int y)
        {
            if (IsShowing || contentView == null)
                return;
            IsShowing = true;
            if (gravity == GravityFlags.NoGravity)
                (X, Y) = (x, y);
            else
                (X, Y) = ViewTree.Place(gravity, x, y, Width, Height);
            contentView.ownerPopup = this;
            contentView.DispatchAttached();
            Host.Popups.Add(this);
        }

        /// <summary>
        /// Negative sizes are stored as given here; Android's two-argument update keeps the current
        /// width or height for a negative value.
        /// </summary>
        public void Update(int width, int height)
        {
            if (!IsShowing)
                return;
            Width = width;
            Height = height;
            contentView.RequestLayout();
        }

        public void Update(int x, int y, int width, int height) => Update(x, y, width, height, false);

        /// <summary>
        /// force is ignored and layout is requested on every call, whereas Android skips the update
        /// when nothing changed unless force is true.
        /// </summary>
        public void Update(int x, int y, int width, int height, bool force)
        {
            if (!IsShowing)
                return;
            X = x;
            Y = y;
            if (width >= 0) Width = width;
            if (height >= 0) Height = height;
            contentView.RequestLayout();
        }

        public void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            Host.Popups.Remove(this);
            contentView.ownerPopup = null;
            contentView.DispatchDetached();
        }
    }

    public class Toast : Java.Lang.Object
    {
        static Toast showing;
        readonly string text;

        Toast(string text) { this.text = text ?? ""; }

        /// <summary>
        /// The context and duration are ignored, so a toast never hides by itself: its text stays
        /// in Host.Toasts until Cancel removes it.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show()
        {
            lock (Host.Toasts)
            {
                Host.Toasts.Add(text);
                showing = this;
            }
        }

        // Hides the toast when it is the one on screen: it leaves the end of Host.Toasts.
        public void Cancel()
        {
            lock (Host.Toasts)
            {
                // Only the toast shown last can be cancelled here; on Android, cancelling an
                // earlier toast that is still showing or queued hides or dequeues it as well.
                if (showing != this || Host.Toasts.Count == 0)
                    return;
                showing = null;
                Host.Toasts.RemoveAt(Host.Toasts.Count - 1);
            }
        }
    }

    // Nothing here starts a scroll, so the scroller is always finished.
    public class OverScroller : Java.Lang.Object
    {
        public OverScroller(Context context) { }
        public bool IsFinished => true;
    }
}
