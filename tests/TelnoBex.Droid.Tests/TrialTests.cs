/*
 * Starts the app in trial, opens the editor and checks for a visible ad banner among popups. With
 * google.com reachable, it walks the library to a picture and checks the purchase prompt. A
 * refused purchase must add no design item and keep the trial flag in memory and in Settings.xml.
 */
using System.IO;
using System.Xml.Linq;
using Android.Gms.Ads;
using Android.Views;
using AndroidStandIn;
using ProPresenter;
using Xunit;

namespace TelnoBex.Droid.Tests
{
    public class TrialTests
    {
        [Fact]
        public void InTrialTheEditorShowsTheBannerAndTheImageLibraryStaysUnpaid()
        {
            Phone.Start();
            Phone.TapHomeButton(1);
            Assert.Contains(Host.Popups, p => p.ContentView is AdView && p.ContentView.Visibility == ViewStates.Visible);
            Assert.True(Host.Tap("Cancel"));
            Assert.True(Host.Tap("OK"));

            // A library picture in trial: the purchase prompt; OK closes it, Purchase goes to the store, which refuses.
            using var reachable = Phone.Reachable("google.com");
            Assert.True(Host.Tap("Library"));
            Host.Advance(1000);
            Assert.True(Host.Tap("Trees"));
            Assert.True(Host.Tap("Deciduous"));
            Assert.True(Host.Tap("Paper Birch"));
            Assert.True(Phone.ScreenShows("Use of the full size images is only available after purchasing"), Host.Screen());
            Assert.True(Host.Tap("OK"));
            Assert.False(Phone.ScreenShows("Use of the full size images"));
            Assert.True(Host.Tap("Paper Birch"));
            Assert.True(Host.Tap("Purchase"));
            // RunUntil keeps the host running until the refusal dialog shows; otherwise the screen
            // text becomes the failure message.
            Assert.True(Host.RunUntil(() => Phone.ScreenShows("[Dialog: Purchase Not Completed]")), Host.Screen());
            Assert.DoesNotContain(MainActivity.designView.Model.Items, i => i.Common == "Paper Birch");
            Assert.True(App.bIsInTrial);
            Assert.True(App.Settings.IsInTrial);
            Assert.True((bool)XDocument.Load(Path.Combine(App.appdataDir, "Settings.xml")).Root.Element("IsInTrial"));
        }
    }
}
