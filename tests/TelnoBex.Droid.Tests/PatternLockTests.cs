/*
 * Tests for the design editor's pattern tracing and its Lock, Hide, Select, Lock Background and
 * Settings menus. Touch sends raw MotionEvents stamped with host time, and Tap and DragTwice
 * combine them and then let posted work run. DesignWith builds a new design with gallery items
 * through GalleryLibraryTests' helpers. Setting reloads Settings.xml on every call, so each assert
 * sees what has been persisted.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Views;
using Android.Widget;
using AndroidStandIn;
using ProPresenter;
using Xunit;
using static TelnoBex.Droid.Tests.GalleryLibraryTests;

namespace TelnoBex.Droid.Tests
{
    public class PatternLockTests
    {
        /// <summary>
        /// Down time and event time are both Host.Now, so a tap lasts zero time.
        /// </summary>
        static void Touch(View v, MotionEventActions action, float x, float y) =>
            v.DispatchTouchEvent(MotionEvent.Obtain(Host.Now, Host.Now, action, x, y, MetaKeyStates.None));

        static void Tap(View v, float x, float y)
        {
            Touch(v, MotionEventActions.Down, x, y);
            Touch(v, MotionEventActions.Up, x, y);
            // The handlers post work, so it must run before the next assert.
            Host.RunUntilIdle();
        }

        // A finger drawn from the view's centre, twice: the first press selects an object, the second drags its handle.
        static void DragTwice(View canvas, View v)
        {
            for (int n = 0; n < 2; n++)
            {
                // The centre of v: with GetX 100 and Width 80, x is 140. Each drag moves 40 right
                // and 30 down, so a movable object ends 40 further right.
                float x = v.GetX() + v.Width / 2, y = v.GetY() + v.Height / 2;
                Touch(canvas, MotionEventActions.Down, x, y);
                Touch(canvas, MotionEventActions.Move, x + 40, y + 30);
                Touch(canvas, MotionEventActions.Up, x + 40, y + 30);
                Host.RunUntilIdle();
            }
        }

        /// <summary>
        /// The file is reloaded on each call, so a value written since the last call is seen.
        /// </summary>
        static XElement Setting(string name) => XDocument.Load(Path.Combine(App.appdataDir, "Settings.xml")).Root.Element(name);

        static InteractiveDesignActivity DesignWith(params string[] path)
        {
            var ed = NewDesign();
            Assert.True(Host.Tap("Gallery"));
            foreach (string row in path)
                Assert.True(Host.Tap(row), row);
            // Back closes the gallery and returns to the editor.
            Host.Back();
            return ed;
        }

        static void UseAsPattern()
        {
            Assert.True(Host.Tap("Tools"));
            // The fourth row of the Tools popup starts pattern tracing.
            Assert.True(ViewTree.Click(((ListView)Host.Popups.Last().ContentView).GetChildAt(3)));
            Host.RunUntilIdle();
            // OK closes the dialog that follows.
            Assert.True(Host.Tap("OK"), Host.Screen());
        }

        [Fact]
        public void TracedPointsClosedOnTheStartGiveAPatternLayerAndCancelLeavesNoPolygon()
        {
            var ed = DesignWith("Trees", "Red Maple");
            View canvas = ed.View;
            // The canvas's first child holds the layers, where a traced outline appears as a
            // PatternPolygon.
            var layers = (ViewGroup)((ViewGroup)canvas).GetChildAt(0);
            bool Traced() => Enumerable.Range(0, layers.ChildCount).Any(i => layers.GetChildAt(i) is PatternPolygon);
            UseAsPattern();
            Tap(canvas, 600, 400);
            Tap(canvas, 900, 400);
            Assert.True(Traced());
            // Cancel removes the outline and leaves pattern mode.
            Assert.True(Host.Tap("Cancel Pattern"));
            Assert.False(Traced());
            Assert.False(ed.bPatternMode);

            UseAsPattern();
            Tap(canvas, 600, 400);
            Tap(canvas, 900, 400);
            Tap(canvas, 900, 800);
            Assert.True(Host.Tap("Undo Point"));
            Tap(canvas, 700, 700);
            // Tapping the start point again closes the outline. The remaining points span x 600 to
            // 900 and y 400 to 700, so the pattern is 300 by 300.
            Tap(canvas, 600, 400);
            var pattern = ed.Model.Items.Single(i => i.IsPattern == 1);
            // The undone point (900, 800) is not in the traced area.
            Assert.Equal(new System.Drawing.SizeF(300, 300), pattern.Size);
            // The pattern image is written into the design's own folder.
            Assert.True(File.Exists(Path.Combine(ed.Model.BaseDirectory, pattern.ImageFileName)));
            Assert.Contains(Objects(ed), v => v.dItem.IsPattern == 1);
            Assert.True(Phone.ScreenShows("[Dialog: Pattern Created]"));
        }

        [Fact]
        public void LockHideSelectAndTheBackgroundLockAndTipSettings()
        {
            var ed = DesignWith("Trees", "Red Maple", "Shrubs", "Hydrangea");
            var maple = Placed(ed, "Red Maple");
            var hydrangea = Placed(ed, "Hydrangea");
            float x = maple.GetX();
            DragTwice(ed.View, maple);
            // While unlocked, the maple follows the drag.
            Assert.Equal(x + 40, maple.GetX());

            Assert.True(Host.Tap("Lock"));
            Assert.True(Host.Tap("Lock All Objects"));
            Host.Back();
            Assert.All(Objects(ed), v => Assert.Equal(1, v.dItem.IsLocked));
            DragTwice(ed.View, maple);
            // Locked, the same drag leaves it where it was.
            Assert.Equal(x + 40, maple.GetX());

            Assert.True(Host.Tap("Hide"));
            Assert.True(Host.Tap("Hide All Objects"));
            Assert.All(Objects(ed), v => Assert.Equal(ViewStates.Gone, v.Visibility));
            Assert.True(Host.Tap("Show All Objects"));
            Assert.All(Objects(ed), v => Assert.Equal(ViewStates.Visible, v.Visibility));
            // This toggles only the Trees category, so the hydrangea among the shrubs stays
            // visible.
            Assert.True(Host.Tap("Show or Hide Trees (Favorite)"));
            Assert.Equal(ViewStates.Gone, maple.Visibility);
            Assert.Equal(ViewStates.Visible, hydrangea.Visibility);
            Host.Back();

            Assert.True(Host.Tap("Select"));
            Assert.True(Host.Tap("Hydrangea"));
            // Picking a name from the Select list makes that object the selected view.
            Assert.Same(hydrangea, ed.selectedView);
            Host.Back();

            Assert.True(Host.Tap("Lock Background"));
            Assert.True(ed.bLockBackground);
            // Each toggle is written to the settings at once, as the next tap turning it back off
            // shows.
            Assert.True((bool)Setting("LockBackground"));
            Assert.True(Host.Tap("Lock Background"));
            Assert.False((bool)Setting("LockBackground"));

            Assert.True(Host.Tap("Settings"));
            // These toggles are on at first, and one tap turns them off.
            Assert.True(Host.Tap("Use Smart Ordering of Objects"));
            Assert.False((bool)Setting("SmartOrdering"));
            Assert.True(Host.Tap("Set Climate Zones"));
            Assert.True(Host.Tap("Zone 3"));
            Assert.False((bool)Setting("Zone3"));
            Host.Back();
            Assert.True(Host.Tap("Settings"));
            Assert.True(Host.Tap("Tip Message Settings"));
            Assert.True(Host.Tap("Show 'Use As Pattern' Tip"));
            Assert.False((bool)Setting("TipUseAsPattern"));
        }
    }
}
