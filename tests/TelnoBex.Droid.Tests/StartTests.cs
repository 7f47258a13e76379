/*
 * Drives a first launch through the test host and checks what it leaves behind: the welcome
 * dialog, the app-data and thumbnail folders, a Settings.xml with LockBackground false, a
 * favourites file, trial flags in App and its settings, and favourite items.
 */
using System.IO;
using System.Xml.Linq;
using AndroidStandIn;
using ProPresenter;
using Xunit;

namespace TelnoBex.Droid.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstRunMakesFoldersSettingsAndFavouritesAndShowsTheWelcomeTip()
        {
            // Passing closeWelcome false keeps the welcome dialog open so the screen can show it,
            // which is why OK is tapped before Home.
            Phone.Start(closeWelcome: false);

            string screen = Host.Screen();
            Assert.Contains("[Dialog: Welcome To CyroLix]", screen);
            Assert.True(Directory.Exists(App.appdataDir));
            Assert.True(Directory.Exists(App.thumbnailDir));
            Assert.False((bool)XDocument.Load(Path.Combine(App.appdataDir, "Settings.xml")).Root.Element("LockBackground"));
            Assert.True(File.Exists(Path.Combine(App.regDir, "Favorites.plcf")));
            Assert.True(App.bIsInTrial);
            Assert.True(App.Settings.IsInTrial);
            Assert.NotEmpty(App.ModelFavorites.Items);

            // The bar's drop-down lists the three screens.
            Assert.True(Host.Tap("OK"));
            Assert.True(Host.Tap("Home"));
            Assert.Contains("Presentations", Host.Screen());
            Assert.Contains("Designs", Host.Screen());
        }
    }
}
