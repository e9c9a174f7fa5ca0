// Stand-in for the shared part of the Toasts.Forms.Plugin package (Plugin.Toasts), which NuGet does not serve here.
// Only the members that the app calls; the Android part (ToastNotification) is in stubs/Android.
using System;
using System.Threading.Tasks;

namespace Plugin.Toasts
{
    public interface IToastNotificator
    {
        Task<INotificationResult> Notify(INotificationOptions options);
    }

    public interface INotificationOptions
    {
        string Description { get; }
        bool IsClickable { get; }
        bool ClearFromHistory { get; }
        DateTime? DelayUntil { get; }
    }

    public class NotificationOptions : INotificationOptions
    {
        public string Description { get; set; }
        public bool IsClickable { get; set; }
        public bool ClearFromHistory { get; set; }
        public DateTime? DelayUntil { get; set; }
    }

    public interface INotificationResult
    {
    }

    public class NotificationResult : INotificationResult
    {
    }
}
