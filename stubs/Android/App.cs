// Stand-in for Mono.Android's Android.App, Android.Content, Android.OS and Android.Runtime: the phone's OS is
// not here. Only the members that the Droid head calls; services, locks and notifications work in process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Android.App
{
    public class Application
    {
        public static Content.Context Context { get; } = new Content.Context();
    }

    public class Activity : Content.Context
    {
        public Content.Intent Intent { get; set; } = new Content.Intent().SetAction(Content.Intent.ActionMain);
        public Views.Window Window { get; } = new Views.Window();
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(OS.Bundle savedInstanceState) { }

        // What Android does when it starts the activity.
        public void PerformCreate(OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);

        // The Back key: with nothing else to go back to, the activity finishes.
        public virtual void OnBackPressed() => Finish();

        /// <summary>
        /// Only marks the activity as finishing; unlike Android, no OnPause, OnStop or OnDestroy
        /// follows.
        /// </summary>
        public void Finish() => IsFinishing = true;
    }

    public abstract class Service : Content.Context
    {
        public virtual void OnCreate() { }

        public virtual StartCommandResult OnStartCommand(Content.Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public virtual void OnDestroy() { }

        public abstract OS.IBinder OnBind(Content.Intent intent);
    }

    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public enum PendingIntentFlags { OneShot = 0x40000000 }

    public class PendingIntent
    {
        public Content.Intent Intent { get; private set; }

        /// <summary>
        /// Keeps only the intent; requestCode and flags, which Android uses, are ignored here.
        /// </summary>
        public static PendingIntent GetActivity(Content.Context context, int requestCode, Content.Intent intent, PendingIntentFlags flags) =>
            new PendingIntent { Intent = intent };
    }

    public class Notification
    {
        public string Title { get; private set; }
        public string Text { get; private set; }

        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Content.Context context) { }

            /// <summary>
            /// Icon, ticker, time and content intent are dropped, and Build returns the same
            /// Notification every time, so later setters still change it; Android's builder keeps
            /// them all and builds a new notification on each call.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetTicker(string tickerText) => this;
            public Builder SetWhen(long when) => this;
            public Builder SetContentIntent(PendingIntent intent) => this;

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Notification Build() => notification;
        }
    }

    // The status bar is the console: one line a notification.
    public class NotificationManager
    {
        public void Notify(int id, Notification notification) =>
            Console.WriteLine($"Notification {id}: {notification.Title}: {notification.Text}");

        public void Cancel(int id) => Console.WriteLine($"Notification {id} cancelled");
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute { }
}

namespace Android.Content
{
    public class Context
    {
        public const string PowerService = "power";
        public const string WifiService = "wifi";
        public const string NotificationService = "notification";

        static readonly Dictionary<Type, App.Service> running = new Dictionary<Type, App.Service>();
        static int startId;

        public object GetSystemService(string name)
        {
            switch (name)
            {
                case PowerService: return new OS.PowerManager();
                case WifiService: return new Net.Wifi.WifiManager();
                case NotificationService: return new App.NotificationManager();
                default: return null;
            }
        }

        // As Android does: the first start creates the service; every start hands it the intent.
        public void StartService(Intent service)
        {
            // OnCreate and OnStartCommand run at once on the caller's thread, while Android posts
            // them to the main thread to run later.
            App.Service instance;
            lock (running)
            {
                if (!running.TryGetValue(service.Component, out instance))
                {
                    instance = (App.Service)Activator.CreateInstance(service.Component);
                    running[service.Component] = instance;
                    instance.OnCreate();
                }
            }
            instance.OnStartCommand(service, 0, Interlocked.Increment(ref startId));
        }

        public bool StopService(Intent service)
        {
            App.Service instance;
            lock (running)
            {
                if (service == null || !running.TryGetValue(service.Component, out instance))
                    return false;
                running.Remove(service.Component);
            }
            // OnDestroy also runs at once on the caller's thread, not later on the main thread as
            // on Android.
            instance.OnDestroy();
            return true;
        }
    }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();
        readonly List<string> categories = new List<string>();

        public Type Component { get; }
        public string Action { get; private set; }
        public ActivityFlags Flags { get; private set; }

        public Intent() { }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value as string : null;

        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var value) && value is int number ? number : defaultValue;

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent AddCategory(string category)
        {
            categories.Add(category);
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public override string ToString() => $"Intent {{ act={Action} cmp={Component} }}";
    }

    [Flags]
    public enum ActivityFlags { ReorderToFront = 0x20000 }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }
}

namespace Android.OS
{
    public class Bundle { }

    public interface IBinder { }

    public class PowerManager
    {
        /// <summary>
        /// Tag and flags are ignored, and the lock's Acquire and Release do nothing, while
        /// Android's keep the CPU running until release.
        /// </summary>
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

        public class WakeLock
        {
            public void Acquire() { }
            public void Release() { }
        }
    }

    [Flags]
    public enum WakeLockFlags { Partial = 1, OnAfterRelease = 0x20000000 }

    // The app's main (UI) thread: a queue of work run in order on one thread, with its own
    // SynchronizationContext so that awaits made there come back to it.
    public sealed class Looper : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public static Looper MainLooper { get; } = new Looper();

        public Thread Thread { get; }

        Looper()
        {
            Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // An uncaught exception is only logged and the loop goes on, whereas on
                    // Android it ends the app's process.
                    Console.WriteLine("FATAL EXCEPTION: main: " + e);
                }
            }
        }

        public void Post(Action action) => queue.Add(action);

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager
    {
        /// <summary>
        /// As with the wake lock, this Wi-Fi lock ignores its mode and tag and holds nothing.
        /// </summary>
        public WifiLock CreateWifiLock(WifiMode lockType, string tag) => new WifiLock();

        public class WifiLock
        {
            public void Acquire() { }
            public void Release() { }
        }
    }

    public enum WifiMode { Full = 1, ScanOnly = 2, FullHighPerf = 3 }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }

    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}

namespace Android
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int IcDialogInfo = 17301659;
        }
    }
}
