// The tests' phone: starts the app afresh on the Android stand-in, as the launcher does, and
// offers the few moves a finger makes that Host has no word for.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Android.Views;
using AndroidStandIn;
using ProPresenter;
using TelnoBex.Droid;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelnoBex.Droid.Tests
{
    public static class Phone
    {
        // The app's classes keep their state in statics; a new start is a new process on a phone.
        static readonly Type[] Stateful =
        {
            typeof(App), typeof(MainActivity), typeof(HomeViewFragment), typeof(InteractiveDesignActivity),
            typeof(PresentationListFragement), typeof(InteractiveDesignListActivity),
            typeof(ObjectFinder), typeof(Favorites), typeof(ObjectIndex),
        };

        static readonly (FieldInfo field, object value)[] Initial = Stateful
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(f => !f.IsLiteral && !f.IsInitOnly).Select(f => (f, f.GetValue(null))).ToArray();

        public static MainActivity Start(Action beforeLaunch = null, bool closeWelcome = true)
        {
            Host.Reset();
            foreach (var (field, value) in Initial)
            {
                bool fresh = value != null && !(value is string) && !field.FieldType.IsValueType
                    && field.FieldType.GetConstructor(Type.EmptyTypes) != null;
                field.SetValue(null, fresh ? Activator.CreateInstance(field.FieldType) : value);
            }
            beforeLaunch?.Invoke();
            Host.Launch();
            Host.Advance(1000);
            if (closeWelcome) Assert.True(Host.Tap("OK"), Host.Screen());
            return (MainActivity)Host.Current;
        }

        public static View Decor => Host.Current.Window.DecorView;

        // The four home buttons carry no text, only their ids 1 to 4.
        public static void TapHomeButton(int id)
        {
            Assert.True(ViewTree.Click(Decor.FindViewById(id)));
            Host.RunUntilIdle();
        }

        public static bool ScreenShows(string text) => Host.Screen().Contains(text);

        // The reachability check connects to port 80 of the host it names, here this machine: a listener of the test's
        // own answers, or, when stubs/servers/start's servers run, theirs (null then).
        public static TcpListener Reachable(string host)
        {
            Host.Hosts[host] = "127.0.0.1";
            var listener = new TcpListener(IPAddress.Loopback, 80);
            try { listener.Start(); }
            catch (SocketException) { return null; }
            // Each connection is closed at once, so other requests to this machine's port 80 fail fast.
            Task.Run(async () =>
            {
                try { while (true) (await listener.AcceptSocketAsync()).Close(); }
                catch (Exception) { }
            });
            return listener;
        }

        public static string DocumentFile(string name) => Path.Combine(App.documentDir, name);
    }
}
