// Stand-in for Xamarin.Forms.Platform.Android and the Android part of the toast plug-in (Plugin.Toasts): there is
// no Android view tree here. Forms.Init gives Xamarin.Forms this process's main thread, timers and console; the
// renderers' bases only let the app's renderers compile, none is rebuilt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(SystemResourcesProvider))]

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            // The activity and bundle are ignored; unlike Xamarin.Forms, no Android resources or
            // display metrics are read.
            Device.PlatformServices = new AndroidPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            IsInitialized = true;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => Thread.CurrentThread != Looper.MainLooper.Thread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light, whatever the system setting, while Xamarin.Forms follows the device's dark
        /// mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

        public Ticker CreateTicker() => new LooperTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
        }

        string IPlatformServices.GetMD5Hash(string input) => GetHash(input);

        public Color GetNamedColor(string name) => Color.Default;

        // Android's text sizes, in scaled pixels.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Caption: return 12;
                case NamedSize.Body:
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        // The browser is not here: the address it would open is written on the console.
        public void OpenUriAction(Uri uri) => Console.WriteLine("Open: " + uri);

        public void QuitApplication() => throw new NotSupportedException();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Looper.MainLooper.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }
    }

    class LooperTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer() =>
            timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals()), null, 0, 16);

        protected override void DisableTimer() => timer?.Dispose();
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, so the Device.Styles entries that Xamarin.Forms fills from the
        /// platform are missing here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    public class FormsAppCompatActivity : Activity
    {
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>
        /// Does nothing: no layout is set up, so TabLayoutResource and ToolbarResource are stored
        /// but never read here.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState) { }

        /// <summary>
        /// Sets Current and sends Start only; no renderer or view is made for the pages, unlike
        /// Xamarin.Forms.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            application.SendStart();
        }

        // The Back key goes to the page on top first; when it does not take it, the activity finishes.
        public override void OnBackPressed()
        {
            if (Application.Current?.MainPage?.SendBackButtonPressed() != true)
                base.OnBackPressed();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public class ViewRenderer<TView, TControl> : global::Android.Views.View where TView : View where TControl : global::Android.Views.View
    {
        public TView Element { get; private set; }

        public TControl Control { get; private set; }

        /// <summary>
        /// Element and Control stay null and these hooks are never called by this stub, whereas
        /// Xamarin.Forms calls them as elements change.
        /// </summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }

        protected virtual void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) { }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Views.View> { }

    public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView> { }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Views.View> { }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            new global::Android.Graphics.Color((int)(self.A * 255) << 24 | (int)(self.R * 255) << 16 | (int)(self.G * 255) << 8 | (int)(self.B * 255));
    }
}

namespace Plugin.Toasts
{
    public class PlatformOptions
    {
        public int SmallIconDrawable { get; set; }
    }

    // A toast is a console line, shown when DelayUntil comes.
    public class ToastNotification : IToastNotificator
    {
        public static void Init(Activity activity, PlatformOptions options) { }

        public async Task<INotificationResult> Notify(INotificationOptions options)
        {
            var wait = (options.DelayUntil ?? DateTime.Now) - DateTime.Now;
            if (wait > TimeSpan.Zero)
                await Task.Delay(wait);
            Console.WriteLine("Toast: " + options.Description);
            return new NotificationResult();
        }
    }
}
