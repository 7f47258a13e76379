/*
 * Tests for the home screen: the navigation dropdown and home buttons, the resume prompt after the
 * app is left, the account dialog's registration email and its saved settings, and copying design
 * packages from a folder the user picks. Fields and Views walk the view tree of the topmost
 * dialog, so they only make sense while a dialog is open.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidStandIn;
using ProPresenter;
using Xamarin.Essentials;
using Xunit;

namespace TelnoBex.Droid.Tests
{
    public class HomeTests
    {
        // The text fields of the top dialog, in list order.
        static EditText[] Fields() => Views(Host.Dialogs.Last().Window.DecorView).OfType<EditText>().ToArray();

        /// <summary>
        /// A depth-first, pre-order walk: the view itself, then each child's whole subtree in child
        /// order. For that reason Fields lists its text fields in layout order.
        /// </summary>
        static System.Collections.Generic.IEnumerable<View> Views(View v)
        {
            yield return v;
            if (v is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++)
                    foreach (View c in Views(g.GetChildAt(i))) yield return c;
        }

        [Fact]
        public void HomeButtonsAndDropDownReachTheirScreensAndAPauseOffersTheLastDesign()
        {
            Phone.Start();
            // "Home" opens the dropdown and "Presentations" picks an entry; a non-null
            // presentationList shows that the screen was built.
            Assert.True(Host.Tap("Home"));
            Assert.True(Host.Tap("Presentations"));
            Assert.NotNull(MainActivity.presentationList);
            Assert.True(Host.Tap("Presentations"));
            Assert.True(Host.Tap("Home"));
            // Home button 2 opens the design list.
            Phone.TapHomeButton(2);
            Assert.NotNull(MainActivity.designList);
            Assert.True(Host.Tap("Designs"));
            Assert.True(Host.Tap("Home"));

            // A new design, saved as Garden, then home.
            Phone.TapHomeButton(1);
            Assert.Equal("New Design", MainActivity.designView.Model.Title);
            // Cancel closes the camera prompt, and OK closes the tip that follows.
            Assert.True(Host.Tap("Cancel"));
            Assert.True(Host.Tap("OK"));
            Assert.True(Host.Tap("Save"));
            // The first text field of the save dialog is the design name.
            Fields()[0].Text = "Garden";
            Assert.True(Host.Tap("Save As"));
            Assert.True(Host.Tap("Designs"));
            Assert.True(Host.Tap("Home"));
            // Going home closes the editor, which clears designView.
            Assert.Null(MainActivity.designView);

            // Back after the home key: the home screen offers the last design, Yes reopens it.
            Host.Home();
            Host.Reopen();
            Host.Advance(1000);
            Assert.Contains("[Dialog: Resume Previous Project?]", Host.Screen());
            Assert.True(Host.Tap("Yes"));
            Assert.Equal("Garden", MainActivity.designView.Model.Title);
        }

        [Fact]
        public void AccountFieldsAreKeptAndRegistrationNeedsAName()
        {
            Phone.Start();
            Assert.True(Host.Tap("Account"));
            Assert.True(Host.Tap("Register For Support"));
            // With empty fields, registration shows an alert and sends no email.
            Assert.Contains("[Dialog: Incomplete User Information]", Host.Screen());
            Assert.Empty(Host.Requests.OfType<EmailMessage>());
            Assert.True(Host.Tap("OK"));

            // Six values in field order, so Fields must return at least six fields.
            string[] typed = { "Ann Lee", "Green Co", "1 Oak St", "Springfield", "IL", "62701" };
            EditText[] fields = Fields();
            for (int i = 0; i < typed.Length; i++) fields[i].Text = typed[i];
            Assert.True(Host.Tap("Register For Support"));
            EmailMessage mail = Host.Requests.OfType<EmailMessage>().Single();
            Assert.Equal("home-app@vendor.example", mail.To.Single());
            // Carriage returns are removed, so the check holds with either line ending.
            Assert.StartsWith("Ann Lee\nGreen Co\n", mail.Body.Replace("\r", ""));
            Assert.Contains("User ID = " + Host.DeviceId, mail.Body);
            Assert.EndsWith("Version = 3.0 A0", mail.Body);

            // Exit writes the fields to Settings.xml, and they are read back in the order of
            // names.
            Assert.True(Host.Tap("Exit"));
            XElement settings = XDocument.Load(Path.Combine(App.appdataDir, "Settings.xml")).Root;
            string[] names = { "Name", "Company", "Address1", "City", "State", "Zip" };
            // Casting a missing element to string gives null, which would fail the comparison.
            Assert.Equal(typed, names.Select(n => (string)settings.Element(n)));
        }

        [Fact]
        public void FindDesignFilesCopiesThePickedFoldersDesigns()
        {
            Phone.Start();
            // A folder holding one design package and one other file, to show that only packages
            // are copied.
            string old = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Old");
            Directory.CreateDirectory(old);
            File.WriteAllText(Path.Combine(old, "Patio.plcd"), "package");
            File.WriteAllText(Path.Combine(old, "notes.txt"), "other");

            Assert.True(Host.Tap("Account"));
            Assert.True(Host.Tap("Find Design Files"));
            Assert.True(Host.Tap("Yes"));
            Host.Advance(1000);
            // The picker must be the only launched intent; its request code is used to deliver the
            // result.
            var (picker, code) = Host.Intents.Single();
            Assert.Equal(Intent.ActionOpenDocumentTree, picker.Action);
            // This tree address names primary:Old, the folder created above.
            var tree = Android.Net.Uri.Parse("content://com.android.externalstorage.documents/tree/primary:Old");
            Assert.True(Host.Deliver(code, Result.Ok, new Intent().SetData(tree)));
            // The package arrives unchanged, and the text file is not copied.
            Assert.Equal("package", File.ReadAllText(Phone.DocumentFile("Patio.plcd")));
            Assert.False(File.Exists(Phone.DocumentFile("notes.txt")));
        }
    }
}
