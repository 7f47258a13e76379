// Stand-in for Android.OS (Bundle, Handler, Looper, Build); Environment and StatFs are in Graphics/.
using System;
using System.Collections.Generic;
using AndroidStandIn;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public bool ContainsKey(string key) => Values.ContainsKey(key);
        public void PutString(string key, string value) => Values[key] = value;
        public string GetString(string key) => Values.TryGetValue(key, out object v) ? v as string : null;
        public void PutInt(string key, int value) => Values[key] = value;
        public int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public void PutBoolean(string key, bool value) => Values[key] = value;
        public bool GetBoolean(string key, bool defaultValue = false) => Values.TryGetValue(key, out object v) && v is bool b ? b : defaultValue;
    }

    // The one looper is the host's main queue.
    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
        public static Looper MyLooper() => Host.IsMainThread ? MainLooper : null;
    }

    public class Handler : Java.Lang.Object
    {
        public Handler() { }
        public Handler(Looper looper) { }

        public bool Post(Action action)
        {
            Host.Post(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Host.Post(action, delayMillis);
            return true;
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21, LollipopMr1 = 22, M = 23, N = 24, NMr1 = 25, O = 26, OMr1 = 27, P = 28, Q = 29, R = 30,
        S = 31, SV2 = 32, Tiramisu = 33, UpsideDownCake = 34, VanillaIceCream = 35
    }

    public sealed class Build
    {
        public static string Manufacturer => "StandIn";
        public static string Model => "StandIn Tablet";

        public sealed class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Host.SdkInt;

            public static string Release
            {
                get
                {
                    int sdk = Host.SdkInt;
                    if (sdk >= 33) return (sdk - 20).ToString();
                    if (sdk >= 31) return "12";
                    if (sdk >= 29) return (sdk - 19).ToString();
                    if (sdk >= 28) return "9";
                    if (sdk >= 26) return "8." + (sdk - 26);
                    if (sdk >= 24) return "7." + (sdk - 24);
                    return sdk >= 23 ? "6.0" : "5." + (sdk - 21);
                }
            }
        }
    }
}
