using System;
using System.Collections.Generic;
using System.Linq;

namespace ProPresenter
{
    // Looks up the favourite objects by name, from App.ModelFavorites as it is at each call.
    public class ObjectIndex
    {
        static readonly ObjectIndex _instance = new ObjectIndex();
        public static ObjectIndex Instance { get { return _instance; } }

        // The favourites whose common name (else name) starts with prefix, ignoring case, by name.
        public List<DesignItem> GetPlantsStartingWith(string prefix)
        {
            prefix = prefix ?? string.Empty;
            List<DesignItem> items = App.ModelFavorites.Items ?? new List<DesignItem>();
            return items
                .Where(i => (i.Common ?? i.Name ?? string.Empty).StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                .OrderBy(i => i.Common ?? i.Name ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
    }
}
