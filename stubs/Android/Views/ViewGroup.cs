// Stand-in for Android's android.view.ViewGroup (children, layout params, touch dispatch with interception, drawing children).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
    public abstract class ViewGroup : View, IViewParent
    {
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
        }

        internal readonly List<View> children = new List<View>();
        View touchTarget;

        protected ViewGroup(Context context) : base(context) { }
        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public int IndexOfChild(View child) => children.IndexOf(child);

        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, int index)
            => AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());
        public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        /// <summary>
        /// This throws InvalidOperationException here. Android throws IllegalStateException with
        /// this message.
        /// </summary>
        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.parent != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            // The params are used as given. Android runs checkLayoutParams and converts unsuitable
            // params through generateLayoutParams.
            child.LayoutParameters = @params;
            AttachViewToParent(child, index, @params);
            if (attached)
                child.DispatchAttached();
            RequestLayout();
            Invalidate();
        }

        public virtual void RemoveView(View view)
        {
            int i = children.IndexOf(view);
            if (i >= 0)
                RemoveViewAt(i);
        }

        internal void RemoveViewAt(int index)
        {
            View child = children[index];
            DetachViewFromParent(index);
            if (child.attached)
                child.DispatchDetached();
            RequestLayout();
        }

        public virtual void RemoveAllViews()
        {
            while (children.Count > 0)
                RemoveViewAt(children.Count - 1);
        }

        protected void AttachViewToParent(View child, int index, LayoutParams @params)
        {
            child.parent = this;
            if (@params != null && child.LayoutParameters != @params)
                child.LayoutParameters = @params;
            // An index past the end appends the child here. Android throws
            // IndexOutOfBoundsException for such an index and appends only for a negative one.
            children.Insert(index < 0 || index > children.Count ? children.Count : index, child);
            Invalidate();
        }

        protected void DetachViewFromParent(int index)
        {
            View child = children[index];
            if (child == touchTarget)
                touchTarget = null;
            children.RemoveAt(index);
            child.parent = null;
            Invalidate();
        }

        internal void BringChildToFront(View child)
        {
            if (children.Remove(child))
            {
                children.Add(child);
                RequestLayout();
                Invalidate();
            }
        }

        internal virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
                return this;
            foreach (var c in children)
            {
                var v = c.FindViewTraversal(id);
                if (v != null)
                    return v;
            }
            return null;
        }

        internal override void DispatchVisibilityChanged(View changedView, ViewStates v)
        {
            base.DispatchVisibilityChanged(changedView, v);
            foreach (var c in children.ToArray())
                c.DispatchVisibilityChanged(changedView, v);
        }

        internal override void DispatchAttached()
        {
            base.DispatchAttached();
            foreach (var c in children.ToArray())
                c.DispatchAttached();
        }

        internal override void DispatchDetached()
        {
            foreach (var c in children.ToArray())
                c.DispatchDetached();
            base.DispatchDetached();
        }

        // ---- measuring helpers for the layouts ----
        internal static int ChildSpec(int parentSpec, int used, int childDimension)
        {
            int mode = SpecMode(parentSpec), size = Math.Max(0, SpecSize(parentSpec) - used);
            if (childDimension >= 0)
                return Spec(childDimension, Exactly);
            if (childDimension == LayoutParams.MatchParent)
                return mode == Unspecified ? Spec(0, Unspecified) : Spec(size, mode);
            return mode == Unspecified ? Spec(0, Unspecified) : Spec(size, AtMost);
        }

        internal static (int l, int t, int r, int b) Margins(View v)
            => v.LayoutParameters is MarginLayoutParams m ? (m.LeftMargin, m.TopMargin, m.RightMargin, m.BottomMargin) : (0, 0, 0, 0);

        internal void MeasureChildWithMargins(View child, int widthSpec, int widthUsed, int heightSpec, int heightUsed)
        {
            var lp = child.LayoutParameters ?? GenerateDefaultLayoutParams();
            var m = Margins(child);
            child.Measure(ChildSpec(widthSpec, padL + padR + m.l + m.r + widthUsed, lp.Width),
                          ChildSpec(heightSpec, padT + padB + m.t + m.b + heightUsed, lp.Height));
        }

        // ---- touch ----
        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        // Android's order: a Down resets the gesture; the group may intercept; else the topmost child under the
        // point that takes the Down becomes the target of the rest of the gesture (no split between children).
        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            var action = ev.ActionMasked;
            if (action == MotionEventActions.Down)
                touchTarget = null;
            // There is no RequestDisallowInterceptTouchEvent. While a child holds the gesture,
            // OnInterceptTouchEvent is still consulted on every event. Android skips it once the
            // child has disallowed interception.
            bool intercepted = action == MotionEventActions.Down || touchTarget != null ? OnInterceptTouchEvent(ev) : true;

            bool handled;
            if (!intercepted && action == MotionEventActions.Down)
            {
                for (int i = children.Count - 1; i >= 0; i--)
                {
                    View child = children[i];
                    if (child.Visibility != ViewStates.Visible)
                        continue;
                    var local = ToChild(child, ev.GetX(), ev.GetY());
                    if (local.x < 0 || local.y < 0 || local.x >= child.Width || local.y >= child.Height)
                        continue;
                    if (child.DispatchTouchEvent(ev.Mapped((x, y) => ToChild(child, x, y))))
                    {
                        touchTarget = child;
                        break;
                    }
                }
            }

            if (touchTarget == null)
                handled = base.DispatchTouchEvent(ev);
            else if (intercepted)
            {
                var cancel = ev.Mapped((x, y) => ToChild(touchTarget, x, y));
                cancel.Action = MotionEventActions.Cancel;
                touchTarget.DispatchTouchEvent(cancel);
                touchTarget = null;
                handled = true;
            }
            else
            {
                View t = touchTarget;
                handled = action == MotionEventActions.Down || t.DispatchTouchEvent(ev.Mapped((x, y) => ToChild(t, x, y)));
            }

            if (action == MotionEventActions.Up || action == MotionEventActions.Cancel)
                touchTarget = null;
            return handled;
        }

        // A point of this group's coordinates in the child's: scroll, position, then the inverse of translation, rotation, scale.
        internal (float x, float y) ToChild(View child, float x, float y)
        {
            x += ScrollX - child.GetX();
            y += ScrollY - child.GetY();
            if (child.Rotation != 0 || child.ScaleX != 1 || child.ScaleY != 1)
            {
                float px = child.PivotX, py = child.PivotY;
                double r = -child.Rotation * Math.PI / 180;
                float dx = x - px, dy = y - py;
                float rx = (float)(dx * Math.Cos(r) - dy * Math.Sin(r)), ry = (float)(dx * Math.Sin(r) + dy * Math.Cos(r));
                x = px + (child.ScaleX == 0 ? 0 : rx / child.ScaleX);
                y = py + (child.ScaleY == 0 ? 0 : ry / child.ScaleY);
            }
            return (x, y);
        }

        // ---- drawing ----
        protected override void DispatchDraw(Canvas canvas)
        {
            foreach (var c in children.ToArray())
                c.DrawInParent(canvas);
        }
    }
}
