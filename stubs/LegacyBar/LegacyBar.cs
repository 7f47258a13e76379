// Stand-in for the LegacyBar action bar library: a bar view with a title, a drop-down and action items.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace LegacyBar.Library.BarBase
{
    // An action item: its id (a menu id), icon drawable, text label and what it runs when tapped.
    public class LegacyBarAction
    {
        public LegacyBarAction(int id, int drawable, string text, Action action)
        {
            Id = id;
            Drawable = drawable;
            Text = text;
            Action = action;
        }

        public int Id { get; }
        public int Drawable { get; internal set; }
        public string Text { get; }
        public Action Action { get; }
        internal ImageView Icon;
        internal View View;
    }

    // A horizontal bar 56dp high: title, drop-down (the current item; tapping it lists the items in a popup),
    // then one view per action (icon and label). Setting DropDownSelectedItemPosition to another item tells the
    // drop-down's callback, as a Spinner does; SelectDropDownItem picks an item as the user does.
    public class LegacyBar : LinearLayout
    {
        readonly TextView _title;
        readonly TextView _dropDown;
        readonly LinearLayout _actions;
        readonly List<LegacyBarAction> _actionList = new List<LegacyBarAction>();
        string[] _items = new string[0];
        Action<int> _itemSelected;
        int _position;
        PopupWindow _popup;

        public LegacyBar(Context context) : this(context, null) { }

        public LegacyBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Orientation = Orientation.Horizontal;
            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, BarHeight(context));
            _title = new TextView(context) { TextSize = 20 };
            _dropDown = new TextView(context) { TextSize = 18 };
            _dropDown.Click += (s, e) => ShowDropDownItems();
            _actions = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            AddView(_title);
            AddView(_dropDown);
            AddView(_actions);
        }

        static int BarHeight(Context context)
        {
            return (int)(56 * context.Resources.DisplayMetrics.Density);
        }

        public string Title
        {
            get { return _title.Text; }
            set { _title.Text = value ?? ""; }
        }

        public void SetDropDown(Context context, string[] items, Action<int> itemSelected)
        {
            _items = items ?? new string[0];
            _itemSelected = itemSelected;
            DropDownSelectedItemPosition = 0;
        }

        public int DropDownSelectedItemPosition
        {
            get { return _position; }
            set
            {
                bool changed = value != _position;
                _position = value;
                _dropDown.Text = value >= 0 && value < _items.Length ? _items[value] : "";
                // As a Spinner's SetSelection: another position tells the callback, after the current work.
                if (changed && _itemSelected != null) Post(() => _itemSelected(value));
            }
        }

        // As a user's pick: the callback runs only when the item differs from the current one.
        public void SelectDropDownItem(int position)
        {
            if (_popup != null && _popup.IsShowing) _popup.Dismiss();
            _popup = null;
            if (position < 0 || position >= _items.Length || position == _position) return;
            DropDownSelectedItemPosition = position;
        }

        void ShowDropDownItems()
        {
            var list = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            for (int i = 0; i < _items.Length; i++)
            {
                int position = i;
                var item = new TextView(Context) { Text = _items[i], TextSize = 18 };
                item.Click += (s, e) => SelectDropDownItem(position);
                list.AddView(item);
            }
            _popup = new PopupWindow(list, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            int[] location = new int[2];
            _dropDown.GetLocationOnScreen(location);
            _popup.ShowAtLocation(this, GravityFlags.NoGravity, location[0], location[1] + Height);
        }

        public void AddAction(LegacyBarAction action)
        {
            var view = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            action.Icon = new ImageView(Context);
            action.Icon.SetImageResource(action.Drawable);
            var label = new TextView(Context) { Text = action.Text ?? "" };
            view.AddView(action.Icon);
            view.AddView(label);
            action.View = view;
            foreach (View part in new View[] { view, action.Icon, label })
                part.Click += (s, e) => action.Action?.Invoke();
            _actionList.Add(action);
            _actions.AddView(view);
        }

        public void RemoveAction(int id)
        {
            LegacyBarAction action = GetAction(id);
            if (action == null) return;
            _actionList.Remove(action);
            _actions.RemoveView(action.View);
        }

        public void RemoveAllActions()
        {
            foreach (LegacyBarAction action in _actionList) _actions.RemoveView(action.View);
            _actionList.Clear();
        }

        public LegacyBarAction GetAction(int id)
        {
            return _actionList.Find(a => a.Id == id);
        }

        public void SetActionAtMenuIdIcon(int menuId, int drawableId)
        {
            LegacyBarAction action = GetAction(menuId);
            if (action == null) return;
            action.Drawable = drawableId;
            action.Icon.SetImageResource(drawableId);
        }
    }
}
