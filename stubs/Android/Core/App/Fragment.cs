// Stand-in for android.app.Fragment and ListFragment: state moves in Android's order, the view goes into its container.
using System;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidStandIn;

namespace Android.App
{
    public class Fragment : Java.Lang.Object
    {
        internal int state; // FragmentManager.None .. Resumed
        internal bool hasOptionsMenu;
        ViewGroup container;

        public Activity Activity { get; internal set; }
        /// <summary>
        /// Null when not attached; Android's Fragment.getResources throws IllegalStateException
        /// then.
        /// </summary>
        public Resources Resources => Activity?.Resources;
        public View View { get; private set; }
        public int Id { get; internal set; }

        public void SetHasOptionsMenu(bool hasMenu) => hasOptionsMenu = hasMenu;

        public virtual void OnAttach(Activity activity) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnLowMemory() { }
        public virtual void OnConfigurationChanged(Configuration newConfig) { }
        public virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public void StartActivity(Intent intent) => Host.StartActivity(Attached, null, intent, -1);
        public void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(Attached, this, intent, requestCode);

        Activity Attached => Activity ?? throw new Java.Lang.RuntimeException("Fragment " + GetType().Name + " not attached to Activity");

        internal virtual void OnViewMade() { }

        // The state is set before each callback, so a callback that runs transactions sees where the fragment is.
        internal void MoveToState(int target)
        {
            while (state < target)
            {
                switch (++state)
                {
                    case FragmentManager.Created:
                        OnAttach(Activity);
                        // Null bundles throughout, where Android passes saved state when it
                        // recreates a fragment.
                        OnCreate(null);
                        break;
                    case FragmentManager.ActivityCreated:
                        container = Id != 0 ? Activity.FindViewById(Id) as ViewGroup : null;
                        View = OnCreateView(LayoutInflater.FromContext(Activity), container, null);
                        if (View != null)
                        {
                            if (View.Parent == null) container?.AddView(View);
                            OnViewMade();
                            OnViewCreated(View, null);
                        }
                        OnActivityCreated(null);
                        break;
                    case FragmentManager.Started: OnStart(); break;
                    case FragmentManager.Resumed: OnResume(); break;
                }
            }
            while (state > target)
            {
                switch (state--)
                {
                    case FragmentManager.Resumed: OnPause(); break;
                    case FragmentManager.Started: OnStop(); break;
                    case FragmentManager.ActivityCreated:
                        OnDestroyView();
                        if (View != null) container?.RemoveView(View);
                        View = null;
                        container = null;
                        break;
                    case FragmentManager.Created:
                        OnDestroy();
                        OnDetach();
                        break;
                }
            }
        }
    }

    public class ListFragment : Fragment
    {
        IListAdapter adapter;

        /// <summary>
        /// Null before the view is made or after it is destroyed; Android's getListView throws
        /// IllegalStateException instead.
        /// </summary>
        public ListView ListView { get; private set; }

        public IListAdapter ListAdapter
        {
            get => adapter;
            set
            {
                adapter = value;
                if (ListView != null) ListView.Adapter = value;
            }
        }

        /// <summary>
        /// A bare ListView; Android's ListFragment also builds a progress indicator and an
        /// empty-text view around the list.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) =>
            new ListView(Activity) { Id = Android.Resource.Id.List };

        public virtual void OnListItemClick(ListView l, View v, int position, long id) { }

        internal override void OnViewMade()
        {
            ListView = View as ListView ?? View.FindViewById<ListView>(Android.Resource.Id.List);
            if (ListView == null) return;
            ListView list = ListView;
            list.Adapter = adapter;
            list.ItemClick += (sender, e) => OnListItemClick(list, e.View, e.Position, e.Id);
        }

        public override void OnDestroyView()
        {
            ListView = null;
            base.OnDestroyView();
        }
    }
}
