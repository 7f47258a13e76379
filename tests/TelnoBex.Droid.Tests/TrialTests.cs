using System.IO;
using System.Threading.Tasks;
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
        public async Task InTrialTheEditorShowsTheBannerAndTheImageLibraryStaysUnpaid()
        {
            Phone.Start();
            Phone.TapHomeButton(1);
            Assert.Contains(Host.Popups, p => p.ContentView is AdView && p.ContentView.Visibility == ViewStates.Visible);

            // The call of the editor's Purchase button (OnLibraryImageClick, which nothing in the first commit reaches).
            Assert.False(await MainActivity.CheckBilling(true, MainActivity.designView.View));
            Host.RunUntilIdle();
            Assert.Contains("[Dialog: Purchase Not Completed]", Host.Screen());
            Assert.True(App.bIsInTrial);
            Assert.True(App.Settings.IsInTrial);
            Assert.True((bool)XDocument.Load(Path.Combine(App.appdataDir, "Settings.xml")).Root.Element("IsInTrial"));
            Assert.False(MainActivity.CheckLicense());
        }
    }
}
