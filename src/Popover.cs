/*
 * Shows a dialog window beside a sender view, with an arrow pointing at the sender.
 * showPopoverFromRectInViewGroup drives the path: it snapshots the container's translation and
 * scale and measures the sender on screen. AvailablePositions then splits the bounds into four
 * regions around the sender, and BestPosition picks one and records the resolved direction in
 * _arrow. ShowPopoverOnPosition sizes and places the window and re-lays the arrow and content
 * views, calling the AddContentView hook each time. Dismiss clears the current sender, so the same
 * sender can open the popover again, and it restyles the window for the owning activity.
 */
using System;
using System.Collections.Generic;

using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;

using Android.OS;

namespace TelnoBex.Droid
{
    public abstract class Popover : Dialog
    {
        /// <summary>
        /// Direction the arrow points. The first four values are also indices into the list
        /// AvailablePositions returns: Down (0) puts the popover above the sender, Left (1) to its
        /// right, Up (2) below it and Right (3) to its left. Better asks BestPosition to try them
        /// in that order.
        /// </summary>
        public enum Arrow
        {
            Down = 0,
            Left = 1,
            Up = 2,
            Right = 3,
            Better = 4
        }

        /// <summary>
        /// Optional; every callback is guarded by a null check.
        /// </summary>
        public IPopoverListener listener { get; set; }
        /// <summary>
        /// Requested direction. BestPosition resolves it into _arrow, and _arrow is what the layout
        /// step reads.
        /// </summary>
        public Arrow arrow { get; set; }

        Context _context = null;
        /// <summary>
        /// Starts with a 100 by 100 PopoverSize, which sets both the window size and the fit test
        /// in BestPosition; set PopoverSize before showing to change it.
        /// </summary>
        public Popover(Context context, InteractiveDesignActivity ida) : base(context,ProPresenter.Resource.Style.PopoverThemeStyle)
        {
            PopoverSize = new Android.Graphics.Rect(0, 0, 100, 100);
            _ida = ida;
            _context = context;
        }

        /// <summary>
        /// Container passed to the last show call. Its parent and grandparent supply the bounds
        /// used for placement.
        /// </summary>
        private ViewGroup superView;

        /// <summary>
        /// Sender of the popover now showing, or null once dismissed. While it is set, a show call
        /// for the same sender is ignored.
        /// </summary>
        private View viewSender;

        /// <summary>
        /// Screen rectangle of a view: its on-screen origin plus its current width and height.
        /// </summary>
        private Android.Graphics.Rect GetLocationOnScreen(View v)
        {
            int[] ret = new int[2];
            v.GetLocationOnScreen(ret);
            return new Android.Graphics.Rect(ret[0], ret[1], ret[0] + v.Width, ret[1] + v.Height);
        }

        /// <summary>
        /// Builds the four free regions around the sender in Arrow order: above, right, below and
        /// left. Bounds come from the container's grandparent when there is one, else from the
        /// container itself. vOffset and hOffset shift the sender's screen coordinates by the
        /// container's offset in its parent minus the bounds' screen origin. For example, with the
        /// container at Top 0 and the bounds at screen top 50, a sender at screen top 250 gives an
        /// upper region 200 tall.
        /// </summary>
        private List<Android.Graphics.Rect> AvailablePositions(Android.Graphics.Rect senderPosition)
        {
            Android.Graphics.Rect superPosition;
            if (superView.Parent.Parent != null)
            {
                superPosition = GetLocationOnScreen((View)superView.Parent.Parent);
            }
            else
            {
                superPosition = GetLocationOnScreen(superView);
            }
            int vOffset = superView.Top - superPosition.Top;
            int hOffset = superView.Left - superPosition.Left;
            List<Android.Graphics.Rect> result = new List<Android.Graphics.Rect>();
            // The regions above, right and left clamp a negative edge to 0, giving an empty region
            // instead of an inverted one.
            Android.Graphics.Rect rect = new Android.Graphics.Rect(0, 0, superPosition.Width(), senderPosition.Top + vOffset >= 0 ? senderPosition.Top + vOffset : 0);
            result.Add(rect);
            rect = new Android.Graphics.Rect(senderPosition.Right + hOffset >= 0 ? senderPosition.Right + hOffset : 0, 0, superPosition.Width(), superPosition.Height());
            result.Add(rect);
            // The region below takes the sender's bottom as is, with no clamp.
            rect = new Android.Graphics.Rect(0, senderPosition.Bottom + vOffset, superPosition.Width(), superPosition.Height());
            result.Add(rect);
            rect = new Android.Graphics.Rect(0, 0, senderPosition.Left + hOffset >= 0 ? senderPosition.Left + hOffset : 0, superPosition.Height());
            result.Add(rect);
            return result;
        }

        /// <summary>
        /// Window size of the popover; only its width and height are read.
        /// </summary>
        public Android.Graphics.Rect PopoverSize { get; set; }

        /// <summary>
        /// Direction actually used for layout. It keeps its previous value when Better finds no
        /// region that fits.
        /// </summary>
        private Arrow _arrow { get; set; }

        /// <summary>
        /// A fixed arrow takes its region without checking fit. Better scans Down, Left, Up and
        /// Right and stops at the first region at least as wide and as tall as PopoverSize. If none
        /// fits, it returns null and leaves _arrow unchanged.
        /// </summary>
        private Android.Graphics.Rect BestPosition(List<Android.Graphics.Rect> positions)
        {
            Android.Graphics.Rect rect = null;
            if (this.arrow != Arrow.Better)
            {
                rect = positions[(int)this.arrow];
                this._arrow = this.arrow;
            }
            else
            {
                for (int i = 0; i < 4 && rect== null; i++)
                {
                    Android.Graphics.Rect el = positions[i];
                    if (el.Width() >= this.PopoverSize.Width() && el.Height() >= this.PopoverSize.Height())
                    {
                        rect = el;
                        this._arrow = (Arrow)Enum.ToObject(typeof(Arrow), i);
                    }
                }
            }
            return rect;
        }

        /// <summary>
        /// Snapshot of the container's translation (truncated to int) and scale, taken in
        /// showPopoverFromRectInViewGroup and read while laying out.
        /// </summary>
        private int TranslationX;
        private int TranslationY;
        private float ScaleX;
        private float ScaleY;

        /// <summary>
        /// Places the window from senderPosition and _arrow, adjusting senderPosition in place. The
        /// bounds here are the container's parent, not the grandparent used by AvailablePositions.
        /// </summary>
        private void ShowPopoverOnPosition(Android.Graphics.Rect rect, Android.Graphics.Rect senderPosition)
        {
            Rect superPosition = GetLocationOnScreen((View)superView.Parent);
            // Runs only when both scales differ from 1. It undoes the container's translation and
            // clips a sender that starts left of or above 0 by shrinking its width or height. It
            // then scales the sender's position about the container's untranslated origin, and its
            // size by ScaleX and ScaleY. For example, scale 0.5, no translation and the container
            // at (0,0) turn a sender at (200,100) sized 80 by 40 into one at (100,50) sized 40 by
            // 20.
            if (ScaleX != 1 && ScaleY != 1)
            {
                Rect container = GetLocationOnScreen(superView);
                container.Left -= TranslationX;
                container.Top -= TranslationY;
                int width = senderPosition.Width();
                int height = senderPosition.Height();
                senderPosition.Top = senderPosition.Top - TranslationY;
                senderPosition.Left = senderPosition.Left - TranslationX;
                if (senderPosition.Left < 0)
                {
                    width = width + senderPosition.Left;
                    senderPosition.Left = 0;
                }
                if (senderPosition.Top < 0)
                {
                    height = height + senderPosition.Top;
                    senderPosition.Top = 0;
                }
                senderPosition.Top = (int)((senderPosition.Top - container.Top) * ScaleY) + container.Top;
                senderPosition.Left = (int)((senderPosition.Left - container.Left) * ScaleX) + container.Left;
                width = (int)(width * ScaleX);
                height = (int)(height * ScaleY);
                senderPosition.Right = senderPosition.Left + width;
                senderPosition.Bottom = senderPosition.Top + height;
            }
            ImageView arrowImage =  (ImageView) FindViewById(ProPresenter.Resource.Id.popover_arrow);
            LinearLayout content = (LinearLayout) FindViewById(ProPresenter.Resource.Id.content);
            RelativeLayout contentView = (RelativeLayout) FindViewById(ProPresenter.Resource.Id.content_view);
            // Both views are detached so they can be added back with fresh layout params on every
            // show; AddView fails on a view that still has a parent.
            contentView.RemoveView(arrowImage);
            contentView.RemoveView(content);
            RelativeLayout.LayoutParams contentRL = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            RelativeLayout.LayoutParams arrowRL = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            WindowManagerLayoutParams wlp =  Window.Attributes;
            wlp.Width = PopoverSize.Width();
            wlp.Height = PopoverSize.Height();
            // Left and top gravity make X and Y offsets from the top-left corner, matching the
            // screen coordinates computed here.
            wlp.Gravity = GravityFlags.Left | GravityFlags.Top;
            // Trims the sender's bottom and right to the bounds. For example, with bounds 800 tall
            // starting at 0, a sender starting at 700 with height 200 loses 100 and ends at 800.
            if (senderPosition.Top + senderPosition.Height() > superPosition.Height() + superPosition.Top)
            {
                senderPosition.Bottom -= senderPosition.Top + senderPosition.Height() - superPosition.Height() - superPosition.Top;
            }
            if (senderPosition.Left + senderPosition.Width() > superPosition.Width() + superPosition.Left)
            {
                senderPosition.Right -= senderPosition.Left + senderPosition.Width() - superPosition.Width() - superPosition.Left;
            }
            // Each case sets the window origin, picks the arrow drawable and its edge rules, and
            // places the content on the far side of the arrow. When the window would cross a bound
            // it is pinned to that bound. The arrow's margins are then set so the arrow spans only
            // the part of the popover facing the sender.
            switch (this._arrow)
            {
                case Arrow.Down:
                    // Centred horizontally on the sender, ending at its top edge.
                    wlp.X = senderPosition.Left + (senderPosition.Width() / 2) - (PopoverSize.Width() / 2);
                    wlp.Y = senderPosition.Top - PopoverSize.Height();
                    arrowImage.SetImageResource(ProPresenter.Resource.Drawable.popover_down_arrow);
                    arrowRL.AddRule(LayoutRules.AlignParentLeft);
                    arrowRL.AddRule(LayoutRules.AlignParentRight);
                    arrowRL.AddRule(LayoutRules.AlignParentBottom);
                    if (wlp.X < superPosition.Left)
                    {
                        wlp.X = superPosition.Left;
                        // Example: bounds starting at 0, a window 300 wide and a sender from 10 to
                        // 60 give margins of 10 and 240, so the arrow covers 10 to 60.
                        arrowRL.LeftMargin = senderPosition.Left - superPosition.Left;
                        arrowRL.RightMargin = wlp.Width - senderPosition.Right + superPosition.Left;
                    }
                    else if (wlp.X + wlp.Width > superPosition.Width() + superPosition.Left)
                    {
                        wlp.X = superPosition.Width() + superPosition.Left - wlp.Width;
                        arrowRL.LeftMargin = senderPosition.Left - wlp.X;
                        arrowRL.RightMargin = wlp.X + wlp.Width - senderPosition.Right;
                    }
                    contentRL.AddRule(LayoutRules.Above, arrowImage.Id);
                    break;
                case Arrow.Left:
                    // Starts at the sender's right edge, centred vertically on it.
                    wlp.X = senderPosition.Left + senderPosition.Width();
                    wlp.Y = senderPosition.Top + (senderPosition.Height() / 2) - (PopoverSize.Height() / 2);
                    arrowImage.SetImageResource(ProPresenter.Resource.Drawable.popover_left_arrow);
                    arrowRL.AddRule(LayoutRules.AlignParentLeft);
                    arrowRL.AddRule(LayoutRules.AlignParentBottom);
                    arrowRL.AddRule(LayoutRules.AlignParentTop);
                    if (wlp.Y < superPosition.Top)
                    {
                        wlp.Y = superPosition.Top;
                        arrowRL.TopMargin = senderPosition.Top - superPosition.Top;
                        // A sender above the bounds would give a negative margin, so the margin is
                        // floored at 0.
                        if (arrowRL.TopMargin < 0)
                        {
                            arrowRL.TopMargin = 0;
                        }
                        arrowRL.BottomMargin = wlp.Height - senderPosition.Bottom + superPosition.Top;
                    }
                    else if (wlp.Y + wlp.Height > superPosition.Height() + superPosition.Top)
                    {
                        wlp.Y = superPosition.Height() + superPosition.Top - wlp.Height;
                        arrowRL.TopMargin = senderPosition.Top - wlp.Y;
                        arrowRL.BottomMargin = wlp.Y + wlp.Height - senderPosition.Bottom;
                    }
                    contentRL.AddRule(LayoutRules.RightOf, arrowImage.Id);
                    break;
                case Arrow.Right:
                    // Ends at the sender's left edge, centred vertically on it.
                    wlp.X = senderPosition.Left - PopoverSize.Width();
                    wlp.Y = senderPosition.Top + (senderPosition.Height() / 2) - (PopoverSize.Height() / 2);
                    arrowImage.SetImageResource(ProPresenter.Resource.Drawable.popover_right_arrow);
                    arrowRL.AddRule(LayoutRules.AlignParentTop);
                    arrowRL.AddRule(LayoutRules.AlignParentRight);
                    arrowRL.AddRule(LayoutRules.AlignParentBottom);
                    if (wlp.Y < superPosition.Top)
                    {
                        wlp.Y = superPosition.Top;
                        arrowRL.TopMargin = senderPosition.Top - superPosition.Top;
                        if (arrowRL.TopMargin < 0)
                        {
                            arrowRL.TopMargin = 0;
                        }
                        arrowRL.BottomMargin = wlp.Height - senderPosition.Bottom + superPosition.Top;
                    }
                    else if (wlp.Y + wlp.Height > superPosition.Height() + superPosition.Top)
                    {
                        // In this branch the window is not moved. Only the arrow's top margin is
                        // set, to twice the overflow; for example, 30 pixels past the bottom gives
                        // 60.
                        arrowRL.TopMargin = ((wlp.Y + wlp.Height - superPosition.Height() - superPosition.Top) *2);
                    }
                    contentRL.AddRule(LayoutRules.LeftOf, arrowImage.Id);
                    break;
                case Arrow.Up:
                    wlp.X = senderPosition.Left + (senderPosition.Width() / 2) - (PopoverSize.Width() / 2);
                    // Starts at the sender's bottom edge, centred horizontally on it.
                    wlp.Y = senderPosition.Top + senderPosition.Height();
                    arrowImage.SetImageResource(ProPresenter.Resource.Drawable.popover_up_arrow);
                    arrowRL.AddRule(LayoutRules.AlignParentLeft);
                    arrowRL.AddRule(LayoutRules.AlignParentRight);
                    arrowRL.AddRule(LayoutRules.AlignParentTop);
                    if (wlp.X < superPosition.Left)
                    {
                        wlp.X = superPosition.Left;
                        // A sender left of the bounds gives a margin of 0 rather than a negative
                        // one.
                        arrowRL.LeftMargin = (senderPosition.Left < superPosition.Left ? 0 : senderPosition.Left - superPosition.Left);
                        arrowRL.RightMargin = wlp.Width - (senderPosition.Right < superPosition.Left ? 0 : senderPosition.Right - superPosition.Left);

                    }
                    else if (wlp.X + wlp.Width > superPosition.Width() + superPosition.Left)
                    {
                        wlp.X = superPosition.Width() + superPosition.Left - wlp.Width;
                        arrowRL.LeftMargin = senderPosition.Left - wlp.X;
                        arrowRL.RightMargin = wlp.X + wlp.Width - senderPosition.Right;
                    }
                    contentRL.AddRule(LayoutRules.Below, arrowImage.Id);
                    break;
            }


            // The subclass fills the content layout before it is attached again. Content goes in
            // before the arrow, and the content's rules refer to the arrow's id.
            AddContentView(content);
            contentView.AddView(content, contentRL);
            contentView.AddView(arrowImage, arrowRL);
        }

        private InteractiveDesignActivity _ida = null;

        /// <summary>
        /// Hook for subclasses, called on every layout with the content layout to fill; does
        /// nothing here.
        /// </summary>
        public virtual void AddContentView(LinearLayout linearLayout)
        {
        }

        /// <summary>
        /// Shows the popover for viewSender inside container. A call with the sender already
        /// showing does nothing. A different sender first dismisses the current one, which fires
        /// the dismiss callbacks before the show callbacks.
        /// </summary>
        public void showPopoverFromRectInViewGroup(ViewGroup container, View viewSender)
        {
            this.superView = container;
            this.TranslationX = (int)container.TranslationX;
            this.TranslationY = (int)container.TranslationY;
            this.ScaleX = container.ScaleX;
            this.ScaleY = container.ScaleY;
                if (this.viewSender != viewSender)
            {
                if (this.viewSender != null) {
                    
                    this.Dismiss();
                    
                    }
                if (listener != null)
                    listener.PopoverWillShow(this);
                this.viewSender = viewSender;
                Android.Graphics.Rect rect = GetLocationOnScreen(viewSender);
                List<Android.Graphics.Rect> p = AvailablePositions(rect);
                Android.Graphics.Rect r = BestPosition(p);

                
                // BestPosition sets _arrow, and this step reads it, so the two must run in this
                // order.
                ShowPopoverOnPosition(r, rect);

                
                Show();

                if (listener != null)
                    listener.PopoverDidShow(this);
            }
        }

        /// <summary>
        /// Fires WillDismiss, clears viewSender so the next show call for any sender proceeds,
        /// dismisses, then fires DidDismiss. When there is an owning activity with a view, it also
        /// resets the alpha of the activity's expandable list. It then restyles this dialog's
        /// window: background, Attributes.Alpha 60, width fGalleryWidth, the activity view's
        /// height, and Y set to nDisplayHeight minus that height.
        /// </summary>
        public override void Dismiss()
        {
            if (listener != null)
                listener.PopoverWillDismiss(this);
            viewSender = null;
            base.Dismiss();
            if (listener != null)
                listener.PopoverDidDismiss(this);
            
            if(_ida != null && _ida.View != null)
            {

                if (_ida.GetPELV() != null && _ida.GetPELV().expandableistView != null)
                    _ida.GetPELV().expandableistView.Alpha = 255;
                
                if (Window != null)
                {
                    Window.SetBackgroundDrawableResource(ProPresenter.Resource.Drawable.line);
                    Window.Attributes.Alpha = 60;
                    Window.SetLayout((int)_ida.fGalleryWidth, _ida.View.Height);
                    Window.Attributes.Y = _ida.nDisplayHeight - _ida.View.Height;
                }
            }
        }
    }
}
