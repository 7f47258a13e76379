// Stand-in for Android's android.view.MotionEvent and DragEvent (plain event records, with pointers).
using System;

namespace Android.Views
{
    [Flags]
    public enum MotionEventActions
    {
        Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerDown = 5, PointerUp = 6,
        Pointer2Down = 261, Pointer2Up = 262, Mask = 255, PointerIndexMask = 0xff00, PointerIndexShift = 8
    }

    [Flags]
    public enum MetaKeyStates { None = 0, ShiftOn = 1, ShiftLeftOn = 0x40, ShiftRightOn = 0x80, ShiftMask = 0xc1 }

    [Flags]
    public enum MotionEventButtonState { Primary = 1 }

    [Flags]
    public enum Edge { Top = 1, Bottom = 2, Left = 4, Right = 8 }

    [Flags]
    public enum InputSourceType { Touchscreen = 4098 }

    [Flags]
    public enum MotionEventFlags { }

    public sealed class MotionEvent : Java.Lang.Object
    {
        public sealed class PointerProperties : Java.Lang.Object
        {
            public int Id { get; set; }
        }

        public sealed class PointerCoords : Java.Lang.Object
        {
            public float X { get; set; }
            public float Y { get; set; }
        }

        int[] ids;
        float[] xs, ys, rawXs, rawYs;

        MotionEvent() { }

        public MotionEventActions Action { get; set; }
        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
        public int ActionIndex => ((int)Action & 0xff00) >> 8;
        public long DownTime { get; private set; }
        public long EventTime { get; private set; }
        public int PointerCount => ids.Length;
        public float RawX => rawXs[0];
        public float RawY => rawYs[0];

        public float GetX() => xs[0];
        public float GetY() => ys[0];
        public float GetX(int pointerIndex) => xs[pointerIndex];
        public float GetY(int pointerIndex) => ys[pointerIndex];
        public int GetPointerId(int pointerIndex) => ids[pointerIndex];

        static MotionEvent Make(long downTime, long eventTime, MotionEventActions action, int[] ids, float[] xs, float[] ys)
        {
            return new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action,
                ids = ids, xs = xs, ys = ys, rawXs = (float[])xs.Clone(), rawYs = (float[])ys.Clone() };
        }

        /// <summary>
        /// Each Obtain here makes a new event and drops metaState, while Android takes events from
        /// a recycled pool and keeps the meta state.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState)
        {
            return Make(downTime, eventTime, action, new[] { 0 }, new[] { x }, new[] { y });
        }

        /// <summary>
        /// Only the id and the X and Y of each pointer are kept; metaState, button state,
        /// precision, device, edge flags, source and flags are dropped here, unlike Android, which
        /// stores them.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, int pointerCount,
            PointerProperties[] pointerProperties, PointerCoords[] pointerCoords, MetaKeyStates metaState,
            MotionEventButtonState buttonState, float xPrecision, float yPrecision, int deviceId, Edge edgeFlags,
            InputSourceType source, MotionEventFlags flags)
        {
            int[] ids = new int[pointerCount];
            float[] xs = new float[pointerCount], ys = new float[pointerCount];
            for (int i = 0; i < pointerCount; i++)
            {
                ids[i] = pointerProperties[i].Id;
                xs[i] = pointerCoords[i].X;
                ys[i] = pointerCoords[i].Y;
            }
            return Make(downTime, eventTime, action, ids, xs, ys);
        }

        // A copy whose pointers are mapped by map (e.g. into a child's coordinates); raw coordinates are kept.
        internal MotionEvent Mapped(Func<float, float, (float x, float y)> map)
        {
            var e = (MotionEvent)MemberwiseClone();
            e.xs = new float[xs.Length];
            e.ys = new float[ys.Length];
            for (int i = 0; i < xs.Length; i++)
                (e.xs[i], e.ys[i]) = map(xs[i], ys[i]);
            return e;
        }
    }
}
