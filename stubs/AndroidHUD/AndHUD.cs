// Stand-in for AndroidHUD: the modal loading view, shown as a dialog with the status text on the main thread.
using Android.App;
using Android.Content;
using Android.Widget;
using AndroidStandIn;

namespace AndroidHUD
{
    public class AndHUD
    {
        public static readonly AndHUD Shared = new AndHUD();

        readonly object _lock = new object();
        bool _wanted;
        Context _context;
        string _status;
        Dialog _dialog;
        TextView _text;

        // Show and Dismiss may come from any thread; each records what is wanted and the main thread
        // brings the dialog in line with the latest request.
        public void Show(Context context, string status = null)
        {
            lock (_lock)
            {
                _wanted = true;
                _context = context;
                _status = status ?? "";
            }
            Apply();
        }

        public void Dismiss(Context context = null)
        {
            lock (_lock) _wanted = false;
            Apply();
        }

        void Apply()
        {
            if (!Host.IsMainThread)
            {
                Host.Post(Apply);
                return;
            }
            bool wanted;
            Context context;
            string status;
            lock (_lock)
            {
                wanted = _wanted;
                context = _context;
                status = _status;
            }
            if (!wanted || (_dialog != null && _dialog.Context != context))
            {
                if (_dialog != null) _dialog.Dismiss();
                _dialog = null;
            }
            if (!wanted || context == null) return;
            if (_dialog == null)
            {
                _dialog = new Dialog(context, Android.Resource.Style.Theme);
                _text = new TextView(context);
                _dialog.SetContentView(_text);
                _dialog.SetCancelable(false);
                _dialog.SetCanceledOnTouchOutside(false);
                _dialog.Show();
            }
            _text.Text = status;
        }
    }
}
