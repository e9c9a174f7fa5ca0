/*
 * Android service that plays live audio received as raw UDP packets. OnStartCommand reads the
 * ADDRESS and PORT extras sent by AudioService and starts a background thread. That thread binds a
 * datagram socket to the port and writes each packet into a streaming AudioTrack as 8 kHz mono
 * 16-bit PCM. A notification posted from OnCreate opens MainActivity. OnDestroy removes it and
 * clears the listening flag that the receive loop checks.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Media;
using Android.Util;
using Java.Net;
using Java.Lang;

namespace Dravetec.Droid
{
    [Service]
    public class PlayService : Android.App.Service
    {

        // UDP spec
        private const string LOG_TAG = "AudioCall";
        private const int SAMPLE_RATE = 8000;
        private const int SAMPLE_INTERVAL = 8;
        private const int SAMPLE_SIZE = 2;
        /// <summary>
        /// 50 * 8 * 2 = 800 bytes: at 8000 samples per second, 8 samples make one millisecond, and
        /// 2 bytes make one sample, so 800 bytes hold 50 ms of audio.
        /// </summary>
        private const int BUF_SIZE = 50*SAMPLE_INTERVAL*SAMPLE_SIZE; //50ms

        // Sockets
        bool listening = false;
        Java.Net.InetAddress address;
        int port;
        // Notification
        NotificationManager mNM;

        #region Constructor
        public override void OnCreate()
        {
            this.mNM = (NotificationManager)GetSystemService(NotificationService);
            ShowNotification();
        }
        #endregion

        #region Binder
        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            Console.WriteLine("LocalService",
            "Received start id " +
            startId + ": " +
            intent);
            address = InetAddress.GetByName(intent.GetStringExtra("ADDRESS"));
            // A missing PORT extra gives 0, which makes DatagramSocket bind to any free local
            // port.
            port = intent.GetIntExtra("PORT", 0);
            StartListening();
            // RedeliverIntent asks Android to restart the service with the same intent if its
            // process is killed, so the address and port are read again.
            return StartCommandResult.RedeliverIntent;
        }

        public override void OnDestroy()
        {
            // Uses the same App.NOTIFICATION id as ShowNotification, so the posted notification is
            // the one removed. Clearing listening lets the loop exit once its current Receive
            // returns.
            this.mNM.Cancel(App.NOTIFICATION);
            this.listening = false;
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        #endregion


        #region Notifications
        private void ShowNotification()
        {
            var resultIntent = new Intent(this, typeof(MainActivity));
            resultIntent.SetAction(Intent.ActionMain);
            resultIntent.AddCategory(Intent.CategoryLauncher);
            // OneShot makes the pending intent usable only once.
            PendingIntent resultPendingIntent = PendingIntent.GetActivity(this, 0, resultIntent, PendingIntentFlags.OneShot);

            var notification = new Notification.Builder(Android.App.Application.Context)
                .SetSmallIcon(Resource.Drawable.icon)
                .SetTicker("Dravetec Traslations is playing now")
                .SetWhen(Java.Lang.JavaSystem.CurrentTimeMillis())
                .SetContentTitle("Dravetec Translations")
                .SetContentText("Dravetec Traslations is playing now")
                .SetContentIntent(resultPendingIntent)
                .Build();
            this.mNM.Notify(App.NOTIFICATION, notification);
        }
        #endregion

        #region Functions
        public void StartListening()
        {
            // The flag stops a repeated start command from opening a second thread and socket
            // while one is already running.
            if (!this.listening)
            {
                this.listening = true;
                new Java.Lang.Thread(new Action(() =>
                {
                    // The track's buffer is BUF_SIZE, the same 800 bytes as each packet.
                    AudioTrack at = new AudioTrack(Stream.Music, SAMPLE_RATE, ChannelOut.Mono, Encoding.Pcm16bit, BUF_SIZE,
                                                AudioTrackMode.Stream);
                    at.Play();
                    
                    try
                    {
                        DatagramSocket ds = new DatagramSocket(this.port);
                        byte[] buffer = new byte[BUF_SIZE];
                        while (this.listening)
                        {
                            DatagramPacket dp = new DatagramPacket(buffer, BUF_SIZE);
                            // Receive blocks until a packet arrives, and no timeout is set, so
                            // clearing listening takes effect only after the next packet.
                            ds.Receive(dp);
                            // Each packet is written as a full 800-byte block, which is 50 ms of
                            // samples.
                            at.Write(dp.GetData(), 0, BUF_SIZE);

                        }
                        ds.Disconnect();
                        ds.Close();
                        at.Stop();
                        at.Flush();
                        at.Release();
                        this.listening = false;
                    }
                    catch (SocketException e)
                    {
                        // Resetting the flag on an error lets a later start command launch a new
                        // receive thread.
                        Log.Error(LOG_TAG, $"SocketException: {e}");
                        this.listening = false;
                    }
                    catch (Java.IO.IOException e)
                    {
                        Log.Error(LOG_TAG, $"IOException: {e}");
                        this.listening = false;
                    }

                })).Start();
            }
        }
        #endregion

    }
}
