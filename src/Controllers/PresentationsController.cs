/*
 * Lists the documents folder's .mp4 and .pdf files as presentations, sorted by full path ignoring
 * case; a missing folder gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MonoCross.Navigation;
using ProPresenter;

namespace TelnoBex.Controllers
{
    // "Presentations": the .mp4 and .pdf files of the documents folder, by name.
    public class PresentationsController : MXController<PresentationList>
    {
        public override string Load(Dictionary<string, string> parameters)
        {
            PresentationList list = new PresentationList();
            string dir = App.documentDir;
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    // Lowercasing lets .MP4 or .PDF match too.
                    string lower = file.ToLower();
                    if (!lower.EndsWith(".mp4") && !lower.EndsWith(".pdf")) continue;
                    // Anything not .pdf here is .mp4. The name drops the folder and its separator:
                    // folder /docs and file /docs/Tour.mp4 give Tour.mp4.
                    list.Add(new PresentationItem
                    {
                        TypeOfPresentation = lower.EndsWith(".pdf") ? PresentionType.pdf : PresentionType.mp4movie,
                        FullFileName = file,
                        PresentationName = file.Substring(dir.Length + 1)
                    });
                }
            }
            Model = list;
            return string.Empty;
        }
    }
}
