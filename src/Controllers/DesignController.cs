using System.Collections.Generic;
using System.IO;
using MonoCross.Navigation;
using ProPresenter;

namespace TelnoBex.Controllers
{
    // "Design/New": a new design. "Design/{Title}": the saved <documentDir>/<Title>.plcd, unpacked
    // into libraryDir; a package that cannot be read gives a model with neither Files nor Items,
    // which the editor reports as a corrupt design.
    public class DesignController : MXController<InteractiveDesign>
    {
        public const string NewTitle = "New Design";

        public override string Load(Dictionary<string, string> parameters)
        {
            string title;
            if (parameters == null || !parameters.TryGetValue("Title", out title) || string.IsNullOrEmpty(title))
            {
                string folder = Path.Combine(App.libraryDir, NewTitle);
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
                Directory.CreateDirectory(folder);
                Model = DesignPackage.Empty(NewTitle, folder);
                App.bNewView = true;
            }
            else
            {
                string package = Path.Combine(App.documentDir, title + ".plcd");
                Model = (File.Exists(package) ? DesignPackage.Open(package, App.libraryDir, title) : null)
                    ?? new InteractiveDesign { Title = title };
                App.bNewView = false;
            }
            return string.Empty;
        }
    }
}
