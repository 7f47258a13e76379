// Stand-in for Android's android.view.DragEvent and DragAction (drag and drop events as delivered to drag listeners).
using Android.Content;

namespace Android.Views
{
    public enum DragAction { Started = 1, Location = 2, Drop = 3, Ended = 4, Entered = 5, Exited = 6 }

    public sealed class DragEvent : Java.Lang.Object
    {
        readonly float x, y;
        readonly ClipData data;

        internal DragEvent(DragAction action, float x, float y, ClipData data, Java.Lang.Object localState, bool result)
        {
            Action = action;
            this.x = x;
            this.y = y;
            this.data = data;
            LocalState = localState;
            Result = result;
        }

        public DragAction Action { get; }
        /// <summary>
        /// Android's DragEvent also gives the ClipDescription for every action but Ended; this stub
        /// has no such getter.
        /// </summary>
        public ClipData ClipData => Action == DragAction.Drop ? data : null;
        public Java.Lang.Object LocalState { get; }
        public bool Result { get; }
        public float GetX() => x;
        public float GetY() => y;
    }
}
