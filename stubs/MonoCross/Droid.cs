// Stand-in for MonoCross.Droid (MXDroidContainer, MXFragmentView<T>, MXListFragmentView<T>): a replacement written from the callers.
using System;
using Android.App;
using Android.Content;
using AndroidStandIn;
using MonoCross.Navigation;

namespace MonoCross.Droid
{
    // Shows a fragment view in the foreground activity: in its view with id "content_frame" when the app has
    // one (Resource.Id.content_frame), else in the window's content (Android.Resource.Id.Content).
    public class MXDroidContainer : MXContainer
    {
        readonly Context _context;

        MXDroidContainer(Context context)
        {
            _context = context;
        }

        public static void Initialize(MXApplication app, Context context)
        {
            MXApplication.Current = app;
            Instance = new MXDroidContainer(context);
            app.OnAppLoad();
        }

        protected override void ShowView(IMXView view)
        {
            var fragment = view as Fragment;
            if (fragment == null) return;
            if (Host.IsMainThread) Show(fragment);
            else Host.Post(() => Show(fragment));
        }

        void Show(Fragment fragment)
        {
            Activity activity = Host.Current ?? _context as Activity;
            int frame = AppResources.IdOf("Id", "content_frame");
            if (frame == 0 || activity.FindViewById(frame) == null) frame = Android.Resource.Id.Content;
            activity.FragmentManager.BeginTransaction().Replace(frame, fragment).Commit();
        }
    }

    public abstract class MXFragmentView<T> : Fragment, IMXView
    {
        public T Model { get; set; }
        public void SetModel(object model) { Model = (T)model; }
        public abstract void Render();
    }

    // Setting Model once the view has its list adapter (set up by the app's view) tells OnViewModelChanged,
    // so the adapter can take the new model.
    public abstract class MXListFragmentView<T> : ListFragment, IMXView
    {
        T _model;

        public T Model
        {
            get { return _model; }
            set
            {
                _model = value;
                if (ListAdapter != null) OnViewModelChanged(value);
            }
        }

        public void SetModel(object model) { Model = (T)model; }
        public abstract void Render();
        public virtual void OnViewModelChanged(object model) { }
    }
}
