// Stand-in for android.app.Application, the manifest attributes ([Activity], [Application]) and Activity result codes.
using System;
using Android.Content;
using Android.Content.PM;

namespace Android.App
{
    /// <summary>
    /// Only Ok is declared; Android's Result also has Canceled (0) and FirstUser (1).
    /// </summary>
    public enum Result { Ok = -1 }

    public class Application : ContextWrapper
    {
        public Application() { }

        public override Context ApplicationContext => this;

        public virtual void OnCreate() { }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool ResizeableActivity { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ApplicationAttribute : Attribute { }
}
