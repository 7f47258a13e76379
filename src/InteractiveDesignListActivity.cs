using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using MonoCross.Droid;
using MonoCross.Navigation;
using ProPresenter;

namespace TelnoBex.Droid
{
    /// <summary>
    /// The saved designs (.plcd of the documents folder), one row each with its thumbnail; a tap
    /// opens the design in the editor.
    /// </summary>
    public class InteractiveDesignListActivity : MXListFragmentView<InteractiveDesignList>
    {
        class DesignListAdapter : ArrayAdapter<InteractiveDesign>
        {
            public InteractiveDesignList Items { get; set; }

            public DesignListAdapter(Context context, InteractiveDesignList items)
                : base(context, Resource.Layout.design_list_item)
            {
                Items = items ?? new InteractiveDesignList();
            }

            public override int Count
            {
                get { return Items.Count; }
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View v = convertView ?? LayoutInflater.FromContext(Context).Inflate(Resource.Layout.design_list_item, parent, false);
                string title = Items[position].Title;
                v.FindViewById<TextView>(Resource.Id.designtitle).Text = title;

                // The thumbnail the editor saved with the design, else the placeholder.
                ImageView thumb = v.FindViewById<ImageView>(Resource.Id.designthumb);
                string thumbFile = System.IO.Path.Combine(App.thumbnailDir, title.ToLower() + ".jpg");
                Bitmap bitmap = File.Exists(thumbFile) ? BitmapFactory.DecodeFile(thumbFile) : null;
                if (bitmap != null)
                    thumb.SetImageBitmap(bitmap);
                else
                    thumb.SetImageResource(Resource.Drawable.landpanel);
                return v;
            }
        }

        DesignListAdapter _adapter;

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            ListAdapter = _adapter = new DesignListAdapter(Activity, Model);
        }

        public override void OnListItemClick(ListView l, View v, int position, long id)
        {
            base.OnListItemClick(l, v, position, id);
            App.bNewProject = false;
            MXContainer.Navigate("Design/" + _adapter.Items[position].Title);
        }

        public override void Render()
        {
        }

        public override void OnViewModelChanged(object model)
        {
            if (_adapter == null) return;
            _adapter.Items = (InteractiveDesignList)model ?? new InteractiveDesignList();
            _adapter.NotifyDataSetChanged();
        }

        public override void OnStart()
        {
            base.OnStart();
            MainActivity.designList = this;
            MainActivity.SetDesignListBar();
        }

        public override void OnStop()
        {
            MainActivity.designList = null;
            base.OnStop();
        }
    }
}
