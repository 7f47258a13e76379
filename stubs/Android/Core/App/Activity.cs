// Stand-in for android.app.Activity: lifecycle as Android orders it (driven by Host), content view in its Window, results and permissions.
using System;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using AndroidStandIn;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        Window window;
        FragmentManager fragments;
        internal int State; // 0 new, 1 created, 2 started, 3 resumed, -1 destroyed

        public Window Window => window ??= Host.NewWindow(this);
        public Intent Intent { get; set; }
        public FragmentManager FragmentManager => fragments ??= new FragmentManager(this);
        public LayoutInflater LayoutInflater => LayoutInflater.FromContext(this);
        public bool IsFinishing { get; private set; }
        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        /// <summary>
        /// Overrides need not call the base method here; Android throws SuperNotCalledException
        /// when a lifecycle override skips it.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnPostCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
            foreach (Fragment f in FragmentManager.added.ToArray()) f.OnConfigurationChanged(newConfig);
        }

        public virtual void OnBackPressed()
        {
            if (!FragmentManager.PopBackStackImmediate()) Finish();
        }

        public void RunOnUiThread(Action action) => Host.OnMain(action);

        public virtual void SetContentView(View view) => Host.SetContent(Window, view);

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public override void StartActivity(Intent intent) => Host.StartActivity(this, null, intent, -1);
        public void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(this, null, intent, requestCode);

        public void RequestPermissions(string[] permissions, int requestCode) =>
            Host.Post(() => OnRequestPermissionsResult(requestCode, permissions, Host.Answer(permissions)));

        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Host.OnMain(() => Host.Finish(this));
        }

        internal void DispatchActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        // Android's order: fragments follow the activity up and lead it down.
        internal void PerformCreate()
        {
            // Always passes a null bundle; Android passes the saved instance state when it
            // recreates an activity.
            OnCreate(null);
            State = 1;
            FragmentManager.MoveTo(FragmentManager.ActivityCreated);
        }

        internal void PerformStart(bool restart)
        {
            if (restart) OnRestart();
            FragmentManager.ExecutePendingTransactions();
            OnStart();
            State = 2;
            FragmentManager.MoveTo(FragmentManager.Started);
        }

        internal void PerformPostCreate() => OnPostCreate(null);

        internal void PerformResume()
        {
            OnResume();
            State = 3;
            FragmentManager.ExecutePendingTransactions();
            FragmentManager.MoveTo(FragmentManager.Resumed);
        }

        internal void PerformPause()
        {
            FragmentManager.MoveTo(FragmentManager.Started);
            OnPause();
            State = 2;
        }

        internal void PerformStop()
        {
            FragmentManager.MoveTo(FragmentManager.ActivityCreated);
            OnStop();
            State = 1;
        }

        internal void PerformDestroy()
        {
            FragmentManager.MoveTo(FragmentManager.None);
            OnDestroy();
            State = -1;
        }
    }
}
