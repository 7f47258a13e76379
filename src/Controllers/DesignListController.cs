using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MonoCross.Navigation;
using ProPresenter;

namespace TelnoBex.Controllers
{
    // "Designs": the saved designs (.plcd) of the documents folder; each entry's Title is the
    // design name and its BaseDirectory the .plcd path.
    public class DesignListController : MXController<InteractiveDesignList>
    {
        public override string Load(Dictionary<string, string> parameters)
        {
            InteractiveDesignList list = new InteractiveDesignList();
            if (Directory.Exists(App.documentDir))
            {
                IEnumerable<string> packages = Directory.GetFiles(App.documentDir)
                    .Where(f => f.EndsWith(".plcd", StringComparison.OrdinalIgnoreCase))
                    .OrderBy(f => Path.GetFileNameWithoutExtension(f), StringComparer.OrdinalIgnoreCase);
                foreach (string package in packages)
                    list.Add(new InteractiveDesign { Title = Path.GetFileNameWithoutExtension(package), BaseDirectory = package });
            }
            Model = list;
            return string.Empty;
        }
    }
}
