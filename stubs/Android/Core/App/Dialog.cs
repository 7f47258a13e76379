// Stand-in for android.app.Dialog and AlertDialog (+ Builder): a window listed in Host.Dialogs while showing, buttons as real views.
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidStandIn;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        bool created, contentSet, cancelable = true;

        public Dialog(Context context) : this(context, 0) { }

        public Dialog(Context context, int themeResId)
        {
            Context = context;
            Window = Host.NewWindow(context);
            Window.Floating = AppResources.StyleItem(themeResId, "android:windowIsFloating") != "false";
        }

        public Context Context { get; }
        public Window Window { get; }
        public bool IsShowing { get; private set; }
        internal string Title { get; private set; }
        internal bool CanceledOnTouchOutside { get; private set; }

        public event EventHandler ShowEvent;
        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;

        public void SetTitle(string title) => Title = title;
        public void SetCancelable(bool flag) => cancelable = flag;
        public void SetCanceledOnTouchOutside(bool cancel) => CanceledOnTouchOutside = cancel;

        public bool RequestWindowFeature(int featureId)
        {
            if (contentSet) throw new Android.Util.AndroidRuntimeException("requestFeature() must be called before adding content");
            return Window.RequestFeature((WindowFeatures)featureId);
        }

        public void SetFeatureDrawableResource(WindowFeatures featureId, int resId) => Window.SetFeatureDrawableResource(featureId, resId);
        public void SetFeatureDrawableResource(int featureId, int resId) => Window.SetFeatureDrawableResource((WindowFeatures)featureId, resId);

        public virtual void SetContentView(int layoutResID) =>
            SetContentView(LayoutInflater.FromContext(Context).Inflate(layoutResID, (ViewGroup)Window.DecorView, false));

        public virtual void SetContentView(View view)
        {
            contentSet = true;
            Host.SetContent(Window, view);
        }

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnStop() { }

        public virtual void Show()
        {
            Window.DecorView.Visibility = ViewStates.Visible;
            if (IsShowing) return;
            if (!created)
            {
                created = true;
                OnCreate(null);
            }
            OnStart();
            IsShowing = true;
            Host.Dialogs.Add(this);
            Host.Post(() => ShowEvent?.Invoke(this, EventArgs.Empty));
        }

        // Hidden, the dialog still counts as showing, as on Android.
        public virtual void Hide() => Window.DecorView.Visibility = ViewStates.Gone;

        // Shown and not hidden: on the screen, taking taps and the back key.
        internal bool Visible => Window.DecorView.Visibility == ViewStates.Visible;

        public virtual void Dismiss()
        {
            if (!Host.IsMainThread)
            {
                Host.Post(Dismiss);
                return;
            }
            if (!IsShowing) return;
            IsShowing = false;
            Host.Dialogs.Remove(this);
            OnStop();
            Host.Post(() => DismissEvent?.Invoke(this, EventArgs.Empty));
        }

        public virtual void Cancel()
        {
            Host.Post(() => CancelEvent?.Invoke(this, EventArgs.Empty));
            Dismiss();
        }

        public virtual void OnBackPressed()
        {
            if (cancelable) Cancel();
        }
    }

    public class AlertDialog : Dialog
    {
        string message;
        View view;
        readonly (string text, EventHandler<DialogClickEventArgs> handler)[] buttons = new (string, EventHandler<DialogClickEventArgs>)[3];

        protected AlertDialog(Context context) : base(context) { }

        // Message, custom view, then the button row (neutral, negative, positive); a button tells its handler, then dismisses.
        protected override void OnCreate(Bundle savedInstanceState)
        {
            var content = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            if (message != null) content.AddView(new TextView(Context) { Text = message });
            if (view != null) content.AddView(view);
            var row = new LinearLayout(Context) { Orientation = Orientation.Horizontal };
            foreach (DialogButtonType which in new[] { DialogButtonType.Neutral, DialogButtonType.Negative, DialogButtonType.Positive })
            {
                var (text, handler) = buttons[-1 - (int)which];
                if (text == null) continue;
                var button = new Button(Context) { Text = text };
                button.Click += (sender, e) =>
                {
                    handler?.Invoke(this, new DialogClickEventArgs((int)which));
                    Dismiss();
                };
                row.AddView(button);
            }
            content.AddView(row);
            SetContentView(content);
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            readonly (string, EventHandler<DialogClickEventArgs>)[] buttons = new (string, EventHandler<DialogClickEventArgs>)[3];
            string title, message;
            View view;
            bool cancelable = true;

            public Builder(Context context) : this(context, 0) { }
            /// <summary>
            /// Ignores themeResId, and Create always uses theme 0; Android builds the dialog with
            /// the given theme.
            /// </summary>
            public Builder(Context context, int themeResId) { this.context = context; }

            public Builder SetTitle(string title) { this.title = title; return this; }
            public Builder SetMessage(string message) { this.message = message; return this; }
            public Builder SetView(View view) { this.view = view; return this; }
            public Builder SetCancelable(bool cancelable) { this.cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Positive, text, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Negative, text, handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Neutral, text, handler);

            Builder Button(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                buttons[-1 - (int)which] = (text, handler);
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(context) { message = message, view = view };
                buttons.CopyTo(dialog.buttons, 0);
                dialog.SetTitle(title);
                dialog.SetCancelable(cancelable);
                dialog.SetCanceledOnTouchOutside(cancelable);
                return dialog;
            }

            public AlertDialog Show()
            {
                AlertDialog dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}
