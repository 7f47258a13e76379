// Stand-in for MonoCross.Navigation (MXApplication, navigation map, MXContainer, MXController, IMXView): a replacement written from the callers.
using System;
using System.Collections.Generic;

namespace MonoCross.Navigation
{
    public interface IMXView
    {
        void SetModel(object model);
        void Render();
    }

    public interface IMXController
    {
        Type ModelType { get; }
        object GetModel();
        string Load(Dictionary<string, string> parameters);
    }

    public abstract class MXController<T> : IMXController
    {
        public T Model { get; set; }
        public Type ModelType { get { return typeof(T); } }
        public object GetModel() { return Model; }
        public abstract string Load(Dictionary<string, string> parameters);
    }

    // A url pattern ("Designs/{Title}") and the controller that answers it.
    public class NavigationList
    {
        readonly List<KeyValuePair<string, IMXController>> _map = new List<KeyValuePair<string, IMXController>>();

        public void Add(string pattern, IMXController controller)
        {
            _map.Add(new KeyValuePair<string, IMXController>(pattern ?? "", controller));
        }

        // The matching pattern with the fewest {parameters} wins, so "Designs/New" beats "Designs/{Title}".
        internal IMXController Match(string url, Dictionary<string, string> parameters)
        {
            IMXController best = null;
            Dictionary<string, string> bestParams = null;
            string[] parts = (url ?? "").Trim('/').Split('/');
            foreach (var entry in _map)
            {
                string[] pattern = entry.Key.Trim('/').Split('/');
                if (pattern.Length != parts.Length) continue;
                var found = new Dictionary<string, string>();
                bool ok = true;
                for (int i = 0; i < pattern.Length && ok; i++)
                {
                    if (pattern[i].StartsWith("{") && pattern[i].EndsWith("}"))
                        found[pattern[i].Substring(1, pattern[i].Length - 2)] = Uri.UnescapeDataString(parts[i]);
                    else
                        ok = string.Equals(pattern[i], parts[i], StringComparison.OrdinalIgnoreCase);
                }
                if (ok && (bestParams == null || found.Count < bestParams.Count))
                {
                    best = entry.Value;
                    bestParams = found;
                }
            }
            if (bestParams != null)
                foreach (var p in bestParams) parameters[p.Key] = p.Value;
            return best;
        }
    }

    public abstract class MXApplication
    {
        public NavigationList NavigationMap { get; } = new NavigationList();
        public static MXApplication Current { get; internal set; }
        public virtual void OnAppLoad() { }
    }

    // Navigate(url): the controller matching the url loads its model with the url's parameters, then the
    // view registered for that model type gets the model, renders, and is shown by the platform container.
    public abstract class MXContainer
    {
        internal static MXContainer Instance;
        static readonly Dictionary<Type, object> _views = new Dictionary<Type, object>();

        public static void AddView<T>(Type viewType)
        {
            lock (_views) _views[typeof(T)] = viewType;
        }

        public static void AddView<T>(IMXView view)
        {
            lock (_views) _views[typeof(T)] = view;
        }

        public static void Navigate(string url)
        {
            Navigate(null, url);
        }

        public static void Navigate(object fromView, string url)
        {
            if (MXApplication.Current == null) throw new InvalidOperationException("MXContainer is not initialized");
            var parameters = new Dictionary<string, string>();
            IMXController controller = MXApplication.Current.NavigationMap.Match(url, parameters);
            if (controller == null) throw new ArgumentException("No controller is mapped to url '" + url + "'");
            // The string Load returns is discarded here and the view is picked by model type
            // alone, whereas MonoCross uses that string as the view perspective to choose among
            // views registered for the model.
            controller.Load(parameters);
            IMXView view = ViewFor(controller.ModelType);
            if (view == null) throw new InvalidOperationException("No view is registered for " + controller.ModelType.Name);
            view.SetModel(controller.GetModel());
            view.Render();
            Instance.ShowView(view);
        }

        // One instance per registered view type (made once with Activator); a registered instance is used as is.
        static IMXView ViewFor(Type modelType)
        {
            lock (_views)
            {
                object entry;
                if (!_views.TryGetValue(modelType, out entry)) return null;
                var type = entry as Type;
                if (type == null) return (IMXView)entry;
                var view = (IMXView)Activator.CreateInstance(type);
                _views[modelType] = view;
                return view;
            }
        }

        protected abstract void ShowView(IMXView view);
    }
}
