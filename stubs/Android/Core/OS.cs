// Stand-in for Android.OS (Bundle, Handler, Looper, Build); Environment and StatFs are in Graphics/.
using System;
using System.Collections.Generic;
using AndroidStandIn;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
    }

    // The one looper is the host's main queue.
    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper) { }

        /// <summary>
        /// Always returns true here; Android returns false when the looper is quitting.
        /// </summary>
        public bool Post(Action action)
        {
            Host.Post(action);
            return true;
        }
    }

    public enum BuildVersionCodes
    {
        M = 23
    }

    public sealed class Build
    {
        /// <summary>
        /// Fixed strings here; Android reports the device's own maker and model.
        /// </summary>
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
