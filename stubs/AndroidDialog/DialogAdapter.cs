// Stand-in for Android.Dialog.DialogAdapter: a list adapter whose rows are the sections' headers and elements.
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Dialog
{
    public class DialogAdapter : BaseAdapter
    {
        readonly Context _context;
        readonly RootElement _root;
        ListView _list;

        public DialogAdapter(Context context, RootElement root, ListView listView = null)
        {
            _context = context;
            _root = root;
            if (listView != null)
            {
                listView.Adapter = this;
                Attach(listView);
            }
        }

        // Item clicks on the list select the element of the row (the list is learnt here or from GetView).
        void Attach(ListView list)
        {
            _list = list;
            list.ItemClick += (s, e) =>
            {
                List<Element> rows = Rows();
                if (e.Position >= 0 && e.Position < rows.Count) rows[e.Position].Selected();
            };
        }

        // A section header (when it has a caption), then the section's elements, for each section.
        List<Element> Rows()
        {
            var rows = new List<Element>();
            foreach (Section section in _root.Sections)
            {
                if (!string.IsNullOrEmpty(section.Caption)) rows.Add(section);
                foreach (Element element in section) rows.Add(element);
            }
            return rows;
        }

        public override int Count { get { return Rows().Count; } }

        public override long GetItemId(int position) { return position; }

        // Section headers take no taps.
        public override bool IsEnabled(int position) { return !(Rows()[position] is Section); }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (_list == null && parent is ListView list) Attach(list);
            return Rows()[position].GetView(_context);
        }
    }
}
