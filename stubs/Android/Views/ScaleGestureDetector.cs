// Stand-in for Android's android.view.ScaleGestureDetector: follows the span between the pointers of the touch stream.
using System;
using Android.Content;
using AndroidStandIn;

namespace Android.Views
{
    public class ScaleGestureDetector : Java.Lang.Object
    {
        public interface IOnScaleGestureListener
        {
            bool OnScale(ScaleGestureDetector detector);
            bool OnScaleBegin(ScaleGestureDetector detector);
            void OnScaleEnd(ScaleGestureDetector detector);
        }

        readonly IOnScaleGestureListener listener;
        float initialSpan;

        /// <summary>
        /// The context is ignored here. Android reads the span slop and the minimum span from the
        /// context's configuration and resources; this stub fixes the slop at 16 × Host.Density.
        /// </summary>
        public ScaleGestureDetector(Context context, IOnScaleGestureListener listener) { this.listener = listener; }

        public bool IsInProgress { get; private set; }
        public float CurrentSpan { get; private set; }
        public float PreviousSpan { get; private set; }
        public float FocusX { get; private set; }
        public float FocusY { get; private set; }
        public float ScaleFactor => PreviousSpan > 0 ? CurrentSpan / PreviousSpan : 1;

        // As Android's: the focus is the pointers' centre and the span twice their mean distance from it; a scale begins once the
        // span moved past the slop with two pointers down, each move reports it, and a pointer going up or down ends it.
        public bool OnTouchEvent(MotionEvent e)
        {
            var action = e.ActionMasked;
            bool streamDone = action == MotionEventActions.Up || action == MotionEventActions.Cancel;
            if (action == MotionEventActions.Down || streamDone)
            {
                if (IsInProgress)
                {
                    listener.OnScaleEnd(this);
                    IsInProgress = false;
                }
                initialSpan = 0;
                if (streamDone)
                    return true;
            }
            bool configChanged = action == MotionEventActions.Down || action == MotionEventActions.PointerUp || action == MotionEventActions.PointerDown;
            int skip = action == MotionEventActions.PointerUp ? e.ActionIndex : -1;
            int count = 0;
            float sumX = 0, sumY = 0;
            for (int i = 0; i < e.PointerCount; i++)
                if (i != skip) { sumX += e.GetX(i); sumY += e.GetY(i); count++; }
            if (count == 0)
                return true;
            FocusX = sumX / count;
            FocusY = sumY / count;
            float devX = 0, devY = 0;
            for (int i = 0; i < e.PointerCount; i++)
                if (i != skip) { devX += Math.Abs(e.GetX(i) - FocusX); devY += Math.Abs(e.GetY(i) - FocusY); }
            float span = (float)Math.Sqrt(Math.Pow(devX / count * 2, 2) + Math.Pow(devY / count * 2, 2));
            bool wasInProgress = IsInProgress;
            if (IsInProgress && (count < 2 || configChanged))
            {
                listener.OnScaleEnd(this);
                IsInProgress = false;
                initialSpan = span;
            }
            if (configChanged)
                PreviousSpan = CurrentSpan = initialSpan = span;
            // No minimum span is required here. Android also needs the span to reach a minimum
            // size from resources before a scale can begin.
            if (!IsInProgress && count >= 2 && (wasInProgress || Math.Abs(span - initialSpan) > 16 * Host.Density))
            {
                PreviousSpan = CurrentSpan = span;
                IsInProgress = listener.OnScaleBegin(this);
            }
            if (action == MotionEventActions.Move)
            {
                CurrentSpan = span;
                if (IsInProgress && listener.OnScale(this))
                    PreviousSpan = CurrentSpan;
            }
            return true;
        }
    }
}
