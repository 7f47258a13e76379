// Stand-in for Android's android.content.ClipData and ClipDescription (the items a drag carries).
using System.Collections.Generic;

namespace Android.Content
{
    public class ClipDescription : Java.Lang.Object
    {
        /// <summary>
        /// The mime types are dropped here, unlike Android's ClipDescription, which keeps them for
        /// GetMimeType and HasMimeType.
        /// </summary>
        public ClipDescription(string label, string[] mimeTypes) { Label = label; }

        public string Label { get; }
    }

    public class ClipData : Java.Lang.Object
    {
        public class Item : Java.Lang.Object
        {
            public Item(string text) { Text = text; }
            public string Text { get; }
        }

        readonly List<Item> items = new List<Item>();

        public ClipData(ClipDescription description, Item item)
        {
            Description = description;
            items.Add(item);
        }

        public static ClipData NewPlainText(string label, string text) => new ClipData(new ClipDescription(label, new[] { "text/plain" }), new Item(text));

        public ClipDescription Description { get; }
        public int ItemCount => items.Count;
        public Item GetItemAt(int index) => items[index];
        public void AddItem(Item item) => items.Add(item);
    }
}
