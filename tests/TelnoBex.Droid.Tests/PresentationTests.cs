/*
 * Tests for the presentations list: which documents it shows, opening them through view intents,
 * deleting in delete mode or by long press, and downloading a shared link from a local HTTP
 * listener. OpenPresentations starts the app fresh and writes 16-byte placeholder files before
 * opening the screen, so the list is built with them.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Android.Views;
using Android.Widget;
using AndroidStandIn;
using Xunit;

namespace TelnoBex.Droid.Tests
{
    public class PresentationTests
    {
        static void OpenPresentations(params string[] files)
        {
            Phone.Start();
            foreach (string name in files) File.WriteAllBytes(Phone.DocumentFile(name), new byte[16]);
            Assert.True(Host.Tap("Home"));
            Assert.True(Host.Tap("Presentations"));
        }

        static EditText Field(View v)
        {
            // Depth first: the first text field found, or null when the tree has none.
            if (v is EditText field) return field;
            for (int i = 0; v is ViewGroup g && i < g.ChildCount; i++)
                if ((field = Field(g.GetChildAt(i))) != null) return field;
            return null;
        }

        [Fact]
        public void ListsOpensAndDeletesThePresentations()
        {
            // Notes.txt is included to show that other file types are not listed.
            OpenPresentations("Tour.mp4", "Brochure.pdf", "Notes.txt", "Intro.mp4");
            string screen = Host.Screen();
            Assert.Contains("\"Tour.mp4\"", screen);
            Assert.Contains("\"mp4movie\"", screen);
            Assert.Contains("\"pdf\"", screen);
            Assert.DoesNotContain("Notes.txt", screen);

            Assert.True(Host.Tap("Brochure.pdf"));
            Assert.True(Host.Tap("Tour.mp4"));
            // The intents come in tap order, and each carries the type of its file.
            Assert.Equal(new[] { "application/pdf", "video/mp4" }, Host.Intents.Select(i => i.intent.Type));

            // Delete mode, then a tap on the row, confirmed.
            Assert.True(Host.Tap("Delete"));
            Assert.True(Host.Tap("Tour.mp4"));
            Assert.True(Phone.ScreenShows("[Dialog: Delete: Tour.mp4?]"), Host.Screen());
            Assert.True(Host.Tap("Yes"));
            Assert.False(File.Exists(Phone.DocumentFile("Tour.mp4")));
            Assert.False(Phone.ScreenShows("Tour.mp4"), Host.Screen());

            // A long press after the app was left and reopened, confirmed: one dialog.
            Host.Home();
            Host.Reopen();
            ViewTree.LongClick(ViewTree.FindByText(Phone.Decor, "Intro.mp4"));
            Assert.True(Host.Tap("Yes"), Host.Screen());
            Assert.False(Phone.ScreenShows("[Dialog: Delete"), Host.Screen());
            Assert.False(File.Exists(Phone.DocumentFile("Intro.mp4")));
            Assert.False(Phone.ScreenShows("Intro.mp4"), Host.Screen());
            Assert.True(Phone.ScreenShows("Brochure.pdf"));
            // Deleting launched no further intents.
            Assert.Equal(2, Host.Intents.Count);
        }

        [Fact]
        public void DownloadsADropboxLinkIntoTheDocumentsFolder()
        {
            byte[] pdf = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4\n%%EOF\n");
            // Port 0 lets the system pick a free port, which the HTTP listener then takes.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (var server = new HttpListener())
            {
                server.Prefixes.Add("http://127.0.0.1:" + port + "/");
                server.Start();
                string asked = null;
                bool answered = false;
                // Only one request is handled. Its path and query are recorded, and the main
                // thread is checked for responsiveness before the PDF bytes are sent.
                server.GetContextAsync().ContinueWith(t =>
                {
                    asked = t.Result.Request.Url.PathAndQuery;
                    // The main thread answers while the download runs.
                    var ui = new ManualResetEventSlim();
                    Host.Post(ui.Set);
                    answered = ui.Wait(3000);
                    t.Result.Response.OutputStream.Write(pdf, 0, pdf.Length);
                    t.Result.Response.Close();
                });

                OpenPresentations();
                Assert.True(Host.Tap("Dropbox"));
                Field(Host.Dialogs.Last().Window.DecorView).Text = "http://127.0.0.1:" + port + "/s/abc/Plan.pdf?dl=0";
                Assert.True(Host.Tap("Download"));
                Assert.True(Phone.ScreenShows("Copy file to TelnoBex documents?"), Host.Screen());
                Assert.True(Host.Tap("Yes"));
                Host.Advance(1000);

                Assert.True(Host.RunUntil(() => Phone.ScreenShows("\"Plan.pdf\"")), Host.Screen());
                // The app rewrote dl=0 to dl=1 before downloading.
                Assert.Equal("/s/abc/Plan.pdf?dl=1", asked);
                Assert.Equal(pdf, File.ReadAllBytes(Phone.DocumentFile("Plan.pdf")));
                Assert.True(answered);

                // An overwrite whose download fails keeps the file.
                server.Stop();
                Assert.True(Host.Tap("Dropbox"));
                Field(Host.Dialogs.Last().Window.DecorView).Text = "http://127.0.0.1:" + port + "/s/abc/Plan.pdf?dl=0";
                Assert.True(Host.Tap("Download"));
                Assert.True(Phone.ScreenShows("Overwrite existing file"), Host.Screen());
                Assert.True(Host.Tap("Yes"));
                Host.Advance(1000);
                // It waits for the progress view to close.
                Assert.True(Host.RunUntil(() => !Phone.ScreenShows("Downloading from Dropbox")), Host.Screen());
                // The failed overwrite leaves the earlier bytes in place.
                Assert.Equal(pdf, File.ReadAllBytes(Phone.DocumentFile("Plan.pdf")));
            }
        }
    }
}
