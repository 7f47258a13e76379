// Stand-in for Android's adapters (IAdapter, IListAdapter, BaseAdapter, BaseAdapter<T>, ArrayAdapter<T>, IExpandableListAdapter,
// BaseExpandableListAdapter) and android.database.DataSetObserver, which tells a list that its data changed.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Android.Views;

namespace Android.Database
{
    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged() { }
    }
}

namespace Android.Widget
{
    public interface IAdapter
    {
        int Count { get; }
        long GetItemId(int position);
        int GetItemViewType(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        void RegisterDataSetObserver(DataSetObserver observer);
        void UnregisterDataSetObserver(DataSetObserver observer);
    }

    public interface IListAdapter : IAdapter
    {
        bool IsEnabled(int position);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        readonly List<DataSetObserver> observers = new List<DataSetObserver>();

        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual bool IsEnabled(int position) => true;
        public virtual int GetItemViewType(int position) => 0;

        /// <summary>
        /// Duplicate, null and unregistered observers are accepted silently here, unlike Android's
        /// adapters, which throw when an observer is null or already registered, or when an
        /// unregistered one is removed.
        /// </summary>
        public void RegisterDataSetObserver(DataSetObserver observer) => observers.Add(observer);
        public void UnregisterDataSetObserver(DataSetObserver observer) => observers.Remove(observer);

        public void NotifyDataSetChanged()
        {
            foreach (var o in observers.ToArray())
                o.OnChanged();
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    // Rows are the resource layout with the item's text in the given TextView (the root when the id is 0).
    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        readonly int resource, fieldId;
        readonly List<T> objects;

        public ArrayAdapter(Context context, int resource) : this(context, resource, 0, new List<T>()) { }

        public ArrayAdapter(Context context, int resource, int textViewResourceId)
            : this(context, resource, textViewResourceId, new List<T>()) { }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, T[] objects)
            : this(context, resource, textViewResourceId, new List<T>(objects)) { }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects)
        {
            Context = context;
            this.resource = resource;
            fieldId = textViewResourceId;
            this.objects = new List<T>(objects);
        }

        public Context Context { get; }
        public override int Count => objects.Count;
        public override T this[int position] => objects[position];
        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView ?? LayoutInflater.FromContext(Context).Inflate(resource, parent, false);
            var text = (fieldId == 0 ? view : view.FindViewById(fieldId)) as TextView
                ?? throw new InvalidOperationException("ArrayAdapter requires the resource ID to be a TextView");
            T item = this[position];
            text.Text = item?.ToString() ?? "null";
            return view;
        }
    }

    public interface IExpandableListAdapter
    {
        int GroupCount { get; }
        int GetChildrenCount(int groupPosition);
        long GetGroupId(int groupPosition);
        long GetChildId(int groupPosition, int childPosition);
        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        bool IsChildSelectable(int groupPosition, int childPosition);
        void RegisterDataSetObserver(DataSetObserver observer);
        void UnregisterDataSetObserver(DataSetObserver observer);
    }

    public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
    {
        readonly List<DataSetObserver> observers = new List<DataSetObserver>();

        public abstract int GroupCount { get; }
        public abstract bool HasStableIds { get; }
        public abstract Java.Lang.Object GetGroup(int groupPosition);
        public abstract long GetGroupId(int groupPosition);
        public abstract int GetChildrenCount(int groupPosition);
        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);
        public abstract long GetChildId(int groupPosition, int childPosition);
        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        public abstract bool IsChildSelectable(int groupPosition, int childPosition);

        /// <summary>
        /// Android's BaseExpandableListAdapter also has NotifyDataSetChanged, which this stub
        /// lacks, so nothing here ever calls these observers. As in BaseAdapter, duplicates pass
        /// silently.
        /// </summary>
        public void RegisterDataSetObserver(DataSetObserver observer) => observers.Add(observer);
        public void UnregisterDataSetObserver(DataSetObserver observer) => observers.Remove(observer);
    }
}
