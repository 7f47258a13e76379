/*
 * Launcher activity that starts the main activity as a new task, then initialises the MonoCross
 * container and maps each model type to the view class that shows it. It stays off the back stack
 * and is held in sensor landscape. Because it declares the configuration changes it handles
 * itself, rotation and similar changes reach OnConfigurationChanged instead of recreating it, and
 * there the home buttons are rebuilt.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

using MonoCross.Droid;
using TelnoBex.Drawer;
using ProPresenter;

namespace TelnoBex.Droid
{
  [Activity(MainLauncher = true, Theme = "@style/Theme.Splash", LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize | ConfigChanges.ScreenLayout | ConfigChanges.UiMode | ConfigChanges.Keyboard, ScreenOrientation = ScreenOrientation.SensorLandscape, NoHistory = true, ResizeableActivity = false)]
  public class SplashActivity : Activity
  {
    protected override void OnCreate(Bundle bundle)
    {
      base.OnCreate(bundle);
    }

    public override void OnConfigurationChanged(Configuration newConfig)
    {
      base.OnConfigurationChanged(newConfig);

      RequestedOrientation = ScreenOrientation.SensorLandscape;

      // Rebuilds only when the static home view exists and is exactly a HomeViewFragment, not a
      // subclass; the work runs on the UI thread of the activity held in App._lastcontext.
      if (MainActivity.homeView != null && MainActivity.homeView.GetType() == typeof(HomeViewFragment))
      {
          ((Activity)App._lastcontext).RunOnUiThread(() =>
          {
            MainActivity.homeView.BuildTheButtons(true);
          });
      }
    }

    protected override void OnPostCreate(Bundle savedInstanceState)
    {
      base.OnPostCreate(savedInstanceState);

      if (ApplicationContext != null)
      {
        Intent intent = new Intent(ApplicationContext, typeof(MainActivity));
        // NewTask is needed because the start goes through the application context rather than
        // through this activity.
        intent.AddFlags(ActivityFlags.NewTask);
        this.ApplicationContext.StartActivity(intent);
      }
      else
      {
        // Without an application context nothing can start, so the null is wrapped as the inner
        // exception of a startup failure.
        NullReferenceException nullex = new NullReferenceException("ApplicationContext var was null");
        throw new ApplicationException("Application failed to initialize", nullex);
      }

      MXDroidContainer.Initialize(new App(), this); //this forces the static container constructor to be called
      // Each call links a model type to the view class shown when navigating to that model.
      MonoCross.Navigation.MXContainer.AddView<HomeInfo>(typeof(HomeViewFragment));
      MonoCross.Navigation.MXContainer.AddView<InteractiveDesignList>(typeof(InteractiveDesignListActivity));
      MonoCross.Navigation.MXContainer.AddView<InteractiveDesign>(typeof(InteractiveDesignActivity));
      MonoCross.Navigation.MXContainer.AddView<PresentationList>(typeof(PresentationListFragement));
    }


    protected override void OnResume()
    {
      base.OnResume();
    }
  }
}
