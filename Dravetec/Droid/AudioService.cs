/*
 * Starts and stops the audio playback service for the shared Forms code. Play takes a partial wake
 * lock and a high-performance Wi-Fi lock, then starts PlayService with the address and port as
 * intent extras. Stop stops that service and releases both locks. The locks and the intent are
 * kept in fields so that Stop can undo what the last Play did.
 */
using Android.OS;
using Android.App;
using Android.Net.Wifi;
using Android.Content;

[assembly: Xamarin.Forms.Dependency(typeof(Dravetec.Droid.AudioService))]

namespace Dravetec.Droid
{
    public class AudioService : IAudioService
    {
        private PowerManager.WakeLock wakeLock;
        private WifiManager.WifiLock wifiLock;
        private Intent playService =null;

     
        public AudioService()
        {

        }

        public bool Play(string address, int port)
        {

            var context = Android.App.Application.Context;

            var powerManager = (PowerManager)context.GetSystemService(Context.PowerService);
            // A partial wake lock keeps the CPU running while the screen is off, so the UDP
            // receive loop in PlayService can keep going.
            wakeLock = powerManager.NewWakeLock(WakeLockFlags.Partial | WakeLockFlags.OnAfterRelease, "MyWakeLock");
            wakeLock.Acquire();
            var wifiManager = (WifiManager)context.GetSystemService(Context.WifiService);
            wifiLock = wifiManager.CreateWifiLock(WifiMode.FullHighPerf, "MyWifiLock");
            wifiLock.Acquire();

            // These extra keys must match the ones PlayService reads in OnStartCommand: ADDRESS as
            // a string and PORT as an int.
            playService = new Intent(Android.App.Application.Context, typeof(PlayService)).PutExtra("ADDRESS", address).PutExtra("PORT", port);

            Android.App.Application.Context.StartService(playService);
            
            return true;
        }



        public bool Stop()
        {

            Android.App.Application.Context.StopService(playService);
            // Because each lock field is set to null after release, a second Stop skips the
            // release calls.
            if (wifiLock != null)
            {
                wifiLock.Release();
                wifiLock = null;
            }

            if (wakeLock != null)
            {
                wakeLock.Release();
                wakeLock = null;
            }

            return true;
        }


    }


}
