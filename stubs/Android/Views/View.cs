// Stand-in for Android's android.view.View (plain: frame and transforms, events, touch and drag dispatch, drawing to a Canvas).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using AndroidStandIn;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public interface IViewParent
    {
        IViewParent Parent { get; }
    }

    public class View : Java.Lang.Object
    {
        public interface IOnDragListener { bool OnDrag(View v, DragEvent e); }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class DragEventArgs : EventArgs
        {
            public DragEventArgs(bool handled, DragEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public DragEvent Event { get; }
        }

        public class DragShadowBuilder : Java.Lang.Object
        {
            public DragShadowBuilder(View view) { View = view; }
            public View View { get; }
            public virtual void OnDrawShadow(Canvas canvas) => View?.Draw(canvas);
        }

        // Measure specs as Android packs them: mode in the two top bits, size below.
        internal const int Unspecified = 0, Exactly = 1 << 30, AtMost = unchecked((int)0x80000000);
        /// <summary>
        /// Negative sizes become 0 and sizes above the 30-bit range are capped. Android's
        /// makeMeasureSpec only masks the size and mode bits together.
        /// </summary>
        internal static int Spec(int size, int mode) => Math.Max(0, Math.Min(size, 0x3fffffff)) | mode;
        internal static int SpecMode(int spec) => spec & unchecked((int)0xc0000000);
        internal static int SpecSize(int spec) => spec & 0x3fffffff;
        internal static int Resolve(int desired, int spec)
        {
            int mode = SpecMode(spec), size = SpecSize(spec);
            return mode == Exactly ? size : mode == AtMost ? Math.Min(desired, size) : desired;
        }
        internal static int LayoutVersion;
        internal const int LongPressTimeout = 500;

        internal ViewGroup parent;
        internal int left, top, right, bottom, measuredW, measuredH, minW, minH;
        internal int padL, padT, padR, padB;
        internal bool attached;
        internal Window ownerWindow;
        internal Android.Widget.PopupWindow ownerPopup;
        internal Drawable background;
        float translationX, translationY, scaleX = 1, scaleY = 1, rotation, alpha = 1;
        float? pivotX, pivotY;
        ViewStates visibility;
        ViewGroup.LayoutParams layoutParams;
        int scrollX, scrollY;
        bool enabled = true, clickable, longClickable, pressed, longPressed;
        int longPressToken;
        Bitmap cache, unscaledCache;
        bool cacheValid;
        EventHandler clickHandlers;
        EventHandler<TouchEventArgs> touchHandlers;
        IOnDragListener dragListener;

        public View(Context context) { Context = context; }
        /// <summary>
        /// Attributes and style are ignored here. Android applies the XML attributes and default
        /// style in these constructors.
        /// </summary>
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }
        public Resources Resources => Context?.Resources;
        public virtual int Id { get; set; } = -1;
        public virtual Java.Lang.Object Tag { get; set; }
        public string ContentDescription { get; set; }
        public IViewParent Parent => parent;
        public bool Selected { get; set; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool IsFocused { get; internal set; }
        public bool DrawingCacheEnabled { get; set; }

        // ---- geometry ----
        public int Left { get => left; set => SetFrame(value, top, right, bottom); }
        public int Top { get => top; set => SetFrame(left, value, right, bottom); }
        public int Right { get => right; set => SetFrame(left, top, value, bottom); }
        public int Bottom { get => bottom; set => SetFrame(left, top, right, value); }
        public int Width => right - left;
        public int Height => bottom - top;

        public float TranslationX { get => translationX; set { translationX = value; InvalidateParent(); } }
        public float TranslationY { get => translationY; set { translationY = value; InvalidateParent(); } }
        public float ScaleX { get => scaleX; set { scaleX = value; InvalidateParent(); } }
        public float ScaleY { get => scaleY; set { scaleY = value; InvalidateParent(); } }
        public float PivotX { get => pivotX ?? Width / 2f; set { pivotX = value; InvalidateParent(); } }
        public float PivotY { get => pivotY ?? Height / 2f; set { pivotY = value; InvalidateParent(); } }
        public float Rotation { get => rotation; set { rotation = value; InvalidateParent(); } }
        public float Alpha { get => alpha; set { alpha = value; InvalidateParent(); } }
        public float GetX() => left + translationX;
        public float GetY() => top + translationY;
        public void SetX(float x) => TranslationX = x - left;
        public void SetY(float y) => TranslationY = y - top;

        public int ScrollX { get => scrollX; set => ScrollTo(value, scrollY); }
        public int ScrollY { get => scrollY; set => ScrollTo(scrollX, value); }
        /// <summary>
        /// No OnScrollChanged callback is raised here, unlike Android's scrollTo.
        /// </summary>
        public virtual void ScrollTo(int x, int y)
        {
            if (x == scrollX && y == scrollY)
                return;
            scrollX = x;
            scrollY = y;
            Invalidate();
        }

        public ViewGroup.LayoutParams LayoutParameters
        {
            get => layoutParams;
            set { layoutParams = value; RequestLayout(); }
        }

        public void SetMinimumWidth(int minWidth) { minW = minWidth; RequestLayout(); }
        public void SetMinimumHeight(int minHeight) { minH = minHeight; RequestLayout(); }

        public void Layout(int l, int t, int r, int b)
        {
            bool changed = l != left || t != top || r != right || b != bottom;
            SetFrame(l, t, r, b);
            OnLayout(changed, l, t, r, b);
        }

        /// <summary>
        /// There is no OnSizeChanged callback here. Android's setFrame calls onSizeChanged whenever
        /// the width or height changes.
        /// </summary>
        void SetFrame(int l, int t, int r, int b)
        {
            int ow = Width, oh = Height;
            left = l; top = t; right = r; bottom = b;
            if (ow != Width || oh != Height)
                Invalidate();
            InvalidateParent();
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

        internal void Measure(int widthSpec, int heightSpec) => OnMeasure(widthSpec, heightSpec);

        // Sizes the view from the specs; ContentSize is what wrap_content asks for (padding excluded).
        internal virtual void OnMeasure(int widthSpec, int heightSpec)
        {
            var (w, h) = ContentSize(widthSpec, heightSpec);
            measuredW = Resolve(Math.Max(w + padL + padR, minW), widthSpec);
            measuredH = Resolve(Math.Max(h + padT + padB, minH), heightSpec);
        }

        internal virtual (int w, int h) ContentSize(int widthSpec, int heightSpec) => (0, 0);

        /// <summary>
        /// Only one counter shared by every view is bumped here. Android flags this view and its
        /// ancestors and schedules a layout pass.
        /// </summary>
        internal void RequestLayout() => LayoutVersion++;

        /// <summary>
        /// Only position, translation and scroll count here, so rotation and scale of the view and
        /// its ancestors are left out. Android maps the point through each view's transform matrix.
        /// </summary>
        public void GetLocationOnScreen(int[] location)
        {
            float x = 0, y = 0;
            View v = this;
            for (; v.parent != null; v = v.parent)
            {
                x += v.GetX() - v.parent.scrollX;
                y += v.GetY() - v.parent.scrollY;
            }
            var origin = ViewTree.OriginOf(v);
            location[0] = (int)(x + origin.x);
            location[1] = (int)(y + origin.y);
        }

        public void GetDrawingRect(Rect outRect)
        {
            outRect.Left = scrollX;
            outRect.Top = scrollY;
            outRect.Right = scrollX + Width;
            outRect.Bottom = scrollY + Height;
        }

        public void BringToFront() => parent?.BringChildToFront(this);

        // ---- state ----
        public virtual ViewStates Visibility
        {
            get => visibility;
            set
            {
                if (visibility == value)
                    return;
                if (visibility == ViewStates.Gone || value == ViewStates.Gone)
                    RequestLayout();
                visibility = value;
                if (value != ViewStates.Visible)
                    CancelLongPress();
                DispatchVisibilityChanged(this, value);
                InvalidateParent();
            }
        }

        internal virtual void DispatchVisibilityChanged(View changedView, ViewStates v) => OnVisibilityChanged(changedView, v);
        protected virtual void OnVisibilityChanged(View changedView, ViewStates visibility) { }

        /// <summary>
        /// A view with no parent counts as shown here if every view up the chain is visible.
        /// Android's isShown returns false for a view not attached to a window.
        /// </summary>
        internal bool IsShown
        {
            get
            {
                for (View v = this; v != null; v = v.parent)
                    if (v.visibility != ViewStates.Visible)
                        return false;
                return true;
            }
        }

        public virtual bool Enabled { get => enabled; set { enabled = value; Invalidate(); } }
        public bool Clickable { get => clickable; set => clickable = value; }
        public bool LongClickable { get => longClickable; set => longClickable = value; }

        /// <summary>
        /// Touch mode is not considered and no focus-change callbacks fire. Android refuses focus
        /// in touch mode unless FocusableInTouchMode is set, and it calls onFocusChanged.
        /// </summary>
        public bool RequestFocus()
        {
            if (!Focusable || !IsShown)
                return false;
            View root = this;
            while (root.parent != null)
                root = root.parent;
            ViewTree.ClearFocusIn(root);
            IsFocused = true;
            return true;
        }

        public bool RequestFocusFromTouch() => RequestFocus();
        public void ClearFocus() => IsFocused = false;

        // ---- drawing ----
        public void SetBackgroundColor(Color color) => SetBackgroundDrawable(new ColorDrawable(color));
        public void SetBackgroundResource(int resid) => SetBackgroundDrawable(resid == 0 ? null : DrawableLoader.Load(resid));
        public void SetBackgroundDrawable(Drawable d)
        {
            background = d;
            Invalidate();
        }

        public void Invalidate()
        {
            for (View v = this; v != null; v = v.parent)
                v.cacheValid = false;
        }

        /// <summary>
        /// The dirty rectangle is ignored and the whole view is invalidated.
        /// </summary>
        public void Invalidate(Rect dirty) => Invalidate();

        void InvalidateParent() => parent?.Invalidate();

        public virtual void Draw(Canvas canvas)
        {
            if (background != null)
            {
                background.SetBounds(scrollX, scrollY, scrollX + Width, scrollY + Height);
                background.Draw(canvas);
            }
            OnDraw(canvas);
            DispatchDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas) { }
        protected virtual void DispatchDraw(Canvas canvas) { }

        // Draws this view into the parent's canvas at its place: position, translation, rotation, scale about the pivot,
        // clipped to its bounds; below full alpha it is drawn offscreen first and laid on with that alpha.
        internal void DrawInParent(Canvas canvas)
        {
            float a = Math.Clamp(alpha, 0f, 1f);
            if (visibility != ViewStates.Visible || Width <= 0 || Height <= 0 || a <= 0)
                return;
            canvas.Save();
            canvas.Translate(GetX(), GetY());
            if (rotation != 0 || scaleX != 1 || scaleY != 1)
            {
                canvas.Translate(PivotX, PivotY);
                canvas.Rotate(rotation);
                canvas.Scale(scaleX, scaleY);
                canvas.Translate(-PivotX, -PivotY);
            }
            canvas.ClipRect(0, 0, Width, Height);
            if (a < 1)
            {
                var layer = Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Argb8888);
                var lc = new Canvas(layer);
                lc.Translate(-scrollX, -scrollY);
                Draw(lc);
                using (var paint = new Paint { Alpha = (int)(a * 255) })
                    canvas.DrawBitmap(layer, 0, 0, paint);
                layer.Recycle();
            }
            else
            {
                canvas.Translate(-scrollX, -scrollY);
                Draw(canvas);
            }
            canvas.Restore();
        }

        /// <summary>
        /// Both slots are drawn at the view's full size, so autoScale only picks which one is used.
        /// Android scales the autoScale cache for compatibility mode.
        /// </summary>
        public Bitmap GetDrawingCache(bool autoScale)
        {
            if (DrawingCacheEnabled)
            {
                Bitmap b = autoScale ? cache : unscaledCache;
                if (!cacheValid || b == null || b.IsRecycled)
                {
                    b = null;
                    if (Width > 0 && Height > 0)
                    {
                        b = Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Argb8888);
                        var c = new Canvas(b);
                        c.Translate(-scrollX, -scrollY);
                        Draw(c);
                    }
                    if (autoScale) cache = b; else unscaledCache = b;
                    cacheValid = true;
                }
            }
            return autoScale ? cache : unscaledCache;
        }

        public void DestroyDrawingCache()
        {
            if (cache != null && !cache.IsRecycled) cache.Recycle();
            if (unscaledCache != null && !unscaledCache.IsRecycled) unscaledCache.Recycle();
            cache = unscaledCache = null;
        }

        // ---- main thread ----
        public bool Post(Action action)
        {
            Host.Post(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Host.Post(action, delayMillis);
            return true;
        }

        // ---- finding ----
        public View FindViewById(int id) => id == -1 ? null : FindViewTraversal(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        // ---- window attachment ----
        internal virtual void DispatchAttached() => attached = true;

        internal virtual void DispatchDetached()
        {
            CancelLongPress();
            attached = false;
            OnDetachedFromWindow();
        }

        protected virtual void OnDetachedFromWindow() { }

        // ---- clicks ----
        public event EventHandler Click
        {
            add { clickHandlers += value; clickable = true; }
            remove { clickHandlers -= value; }
        }

        public virtual bool PerformClick()
        {
            if (clickHandlers != null)
            {
                clickHandlers(this, EventArgs.Empty);
                return true;
            }
            return false;
        }

        /// <summary>
        /// This always returns false here, and there is no long-click listener. A long press
        /// therefore does nothing unless a subclass overrides this. Android calls the long-click
        /// listener and may show a context menu.
        /// </summary>
        public virtual bool PerformLongClick() => false;

        public void CancelLongPress()
        {
            longPressToken++;
            pressed = false;
        }

        // ---- touch ----
        public event EventHandler<TouchEventArgs> Touch
        {
            add { touchHandlers += value; }
            remove { touchHandlers -= value; }
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (enabled && touchHandlers != null)
            {
                var args = new TouchEventArgs(true, e);
                touchHandlers(this, args);
                if (args.Handled)
                    return true;
            }
            return OnTouchEvent(e);
        }

        // Press, long press after LongPressTimeout (virtual clock), click posted on release, as a clickable Android view does.
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            bool isClickable = clickable || longClickable;
            if (!enabled || !isClickable)
                return isClickable;
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    pressed = true;
                    longPressed = false;
                    int token = ++longPressToken;
                    if (longClickable)
                        Host.Post(() =>
                        {
                            if (pressed && token == longPressToken && PerformLongClick())
                            {
                                longPressed = true;
                                pressed = false;
                            }
                        }, LongPressTimeout);
                    break;
                case MotionEventActions.Move:
                    float slop = 8 * Host.Density;
                    if (e.GetX() < -slop || e.GetY() < -slop || e.GetX() >= Width + slop || e.GetY() >= Height + slop)
                        CancelLongPress();
                    break;
                case MotionEventActions.Up:
                    if (pressed && !longPressed)
                        Host.Post(() => PerformClick());
                    CancelLongPress();
                    break;
                case MotionEventActions.Cancel:
                    CancelLongPress();
                    break;
            }
            return true;
        }

        public virtual bool OnGenericMotionEvent(MotionEvent e) => false;

        // ---- drag and drop ----
        public void SetOnDragListener(IOnDragListener l) => dragListener = l;

        /// <summary>
        /// The drag flags are ignored.
        /// </summary>
        public bool StartDrag(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags)
            => ViewTree.StartDrag(this, data, shadowBuilder, myLocalState);

        internal bool DispatchDragEvent(DragEvent e)
        {
            if (enabled && dragListener != null && dragListener.OnDrag(this, e))
                return true;
            return OnDragEvent(e);
        }

        public virtual bool OnDragEvent(DragEvent e) => false;
    }
}
