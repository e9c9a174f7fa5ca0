/*
 * Android launcher activity. It sets the tab and toolbar layouts, initialises Xamarin.Forms and
 * the toast plugin, loads the shared App, and then colours the status bar. It is locked to
 * portrait and declares that it handles orientation and screen-size changes itself, so those
 * changes do not recreate it.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Net;
using Android.Content;
using Android.Net.Wifi;
using Android.Graphics;
using Plugin.Toasts;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Dravetec.Droid
{
    [Activity(Label = "Dravetec Translations", Theme = "@style/MyTheme", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            // The layout resources are assigned before base.OnCreate, the order the Forms
            // AppCompat activity requires.
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            
            base.OnCreate(bundle);


            global::Xamarin.Forms.Forms.Init(this, bundle);
            // The toast service is registered and initialised before LoadApplication so that the
            // shared code can resolve it once App starts.
            DependencyService.Register<ToastNotification>(); // Register your dependency
            ToastNotification.Init(this, new PlatformOptions
            {                
                SmallIconDrawable=Android.Resource.Drawable.IcDialogInfo // Image resource
            });

            this.Intent.AddFlags(ActivityFlags.ReorderToFront);
            LoadApplication(new App());

            Window.SetStatusBarColor(Android.Graphics.Color.ParseColor("#EE7D00"));
        }
    }
}
