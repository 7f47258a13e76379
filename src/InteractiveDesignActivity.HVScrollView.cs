using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using MonoCross.Droid;
using ProPresenter;

namespace TelnoBex.Droid
{
    public partial class InteractiveDesignActivity : MXFragmentView<InteractiveDesign>
    {
        // The editor's outer view. Its one child is the LayerRelativeView, which DoZoom sizes and
        // scales: a drag pans it while zoomed, a pinch zooms it (the drop of gallery objects and
        // the interception of a pan are in InteractiveDesignActivity.HVScrollView.DropAndPan.cs).
        public partial class HVScrollView : FrameLayout, ScaleGestureDetector.IOnScaleGestureListener
        {
            private InteractiveDesignActivity _ida;
            private OverScroller mScroller;
            private ScaleGestureDetector mScaleDetector;
            private int mTouchSlop = 8;
            private float mLastMotionX;
            private float mLastMotionY;
            private bool mIsBeingDragged = false;
            private float mPinchScale = 1f;

            // Set while two fingers pinch; the objects then take no touch
            // (InteractiveDesignActivity.LayerImageView.ActionsAndTouch.cs).
            public bool bScaling = false;

            public HVScrollView(Context context, InteractiveDesignActivity ida)
                : base(context)
            {
                _ida = ida;
                mScroller = new OverScroller(context);
                mScaleDetector = new ScaleGestureDetector(context, this);
            }

            // The zoomed layer view is larger than this view.
            private bool CanScroll()
            {
                View child = GetChildAt(0);
                return child != null && (child.Width > Width || child.Height > Height);
            }

            // The same conditions as the pan interception in HVScrollView.DropAndPan.cs.
            private bool CanPan()
            {
                return _ida.selectedView == null && !_ida.bPatternMode && !_ida.bLockBackground
                    && (_ida.bIsZoomed || _ida.fLastZoomFactor != 1) && CanScroll();
            }

            public override bool DispatchTouchEvent(MotionEvent e)
            {
                // The pinch is watched before the children get the touch, since an object that
                // took the first finger keeps the gesture.
                mScaleDetector.OnTouchEvent(e);
                MotionEventActions action = e.Action & MotionEventActions.Mask;
                if (action == MotionEventActions.Up || action == MotionEventActions.Cancel)
                    bScaling = false;
                return base.DispatchTouchEvent(e);
            }

            // Gets the touches no child took and those HVScrollView.DropAndPan.cs intercepts once a
            // drag passes the slop; the drag scrolls within the layer view's zoomed size.
            public override bool OnTouchEvent(MotionEvent e)
            {
                if (bScaling || e.PointerCount > 1)
                {
                    mIsBeingDragged = false;
                    return true;
                }
                float x = e.GetX();
                float y = e.GetY();
                switch (e.Action & MotionEventActions.Mask)
                {
                    case MotionEventActions.Down:
                        mLastMotionX = x;
                        mLastMotionY = y;
                        break;
                    case MotionEventActions.Move:
                        if (!CanPan())
                        {
                            mIsBeingDragged = false;
                            break;
                        }
                        if (!mIsBeingDragged && (Math.Abs(x - mLastMotionX) > mTouchSlop || Math.Abs(y - mLastMotionY) > mTouchSlop))
                            mIsBeingDragged = true;
                        if (mIsBeingDragged)
                        {
                            int dx = (int)(mLastMotionX - x);
                            int dy = (int)(mLastMotionY - y);
                            mLastMotionX -= dx;
                            mLastMotionY -= dy;
                            View child = GetChildAt(0);
                            ScrollTo(Math.Max(0, Math.Min(ScrollX + dx, child.Width - Width)),
                                Math.Max(0, Math.Min(ScrollY + dy, child.Height - Height)));
                        }
                        break;
                    case MotionEventActions.Up:
                    case MotionEventActions.Cancel:
                        mIsBeingDragged = false;
                        break;
                }
                return true;
            }

            public bool OnScaleBegin(ScaleGestureDetector detector)
            {
                bScaling = true;
                mIsBeingDragged = false;
                mPinchScale = 1f;
                return true;
            }

            // Spreading the fingers by a quarter steps the zoom up (150, 200, 250 %); pinching
            // them to 80 % goes back to 100 %, as DoZoom does after 250 %.
            public bool OnScale(ScaleGestureDetector detector)
            {
                mPinchScale *= detector.ScaleFactor;
                if (mPinchScale > 1.25f && _ida.fLastZoomFactor < 2.5f)
                {
                    _ida.DoZoom(true);
                    mPinchScale = 1f;
                }
                else if (mPinchScale < 0.8f && (_ida.bIsZoomed || _ida.fLastZoomFactor != 1))
                {
                    _ida.bIsZoomed = true;
                    _ida.fLastZoomFactor = 2.5f;
                    _ida.DoZoom(true);
                    mPinchScale = 1f;
                }
                return true;
            }

            public void OnScaleEnd(ScaleGestureDetector detector)
            {
                bScaling = false;
            }
        }
    }
}
