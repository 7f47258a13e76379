// Stand-in for the Android.Views.Animations and Android.Views.InputMethods namespaces, which the app only imports.
namespace Android.Views.Animations { internal static class ViewsNamespace { } }
namespace Android.Views.InputMethods { internal static class ViewsNamespace { } }
