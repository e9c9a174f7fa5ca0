// Stand-in for Mono.Android's Java.Lang, Java.IO and Java.Net, Android.Media and Android.Util: the phone's OS is not
// here. Only the members that the Droid head calls; the sockets are real .NET sockets, the audio goes to a file.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Java.Lang
{
    public class Thread
    {
        readonly System.Threading.Thread thread;

        public Thread(Action runnable)
        {
            // A background thread, so it does not keep the process alive, unlike a Java thread,
            // which is not a daemon unless set so.
            thread = new System.Threading.Thread(() => runnable()) { IsBackground = true };
        }

        public void Start() => thread.Start();
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}

namespace Java.IO
{
    public class IOException : Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class InterruptedIOException : IOException
    {
        public InterruptedIOException(string message) : base(message) { }
    }
}

namespace Java.Net
{
    public class SocketException : Java.IO.IOException
    {
        public SocketException(string message) : base(message) { }
    }

    public class InetAddress
    {
        public IPAddress Address { get; private set; }

        public static InetAddress GetByName(string host)
        {
            if (!IPAddress.TryParse(host, out var address))
                address = Dns.GetHostAddresses(host)[0];
            return new InetAddress { Address = address };
        }

        public override string ToString() => "/" + Address;
    }

    public class DatagramPacket
    {
        readonly byte[] data;

        public DatagramPacket(byte[] buf, int length)
        {
            data = buf;
            Length = length;
        }

        public int Length { get; internal set; }

        public byte[] GetData() => data;
    }

    // Binds all addresses with SO_REUSEADDR, so that a server on this machine can share the port.
    public class DatagramSocket
    {
        readonly System.Net.Sockets.Socket socket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

        public DatagramSocket(int port)
        {
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            Wrap(() => socket.Bind(new IPEndPoint(IPAddress.Any, port)));
        }

        public void Receive(DatagramPacket p)
        {
            EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
            Wrap(() => p.Length = socket.ReceiveFrom(p.GetData(), 0, p.Length, SocketFlags.None, ref sender));
        }

        public void Disconnect() { }

        public void Close() => socket.Close();

        internal static void Wrap(Action action)
        {
            try
            {
                action();
            }
            catch (System.Net.Sockets.SocketException e)
            {
                throw new SocketException(e.Message);
            }
            catch (ObjectDisposedException e)
            {
                throw new SocketException(e.Message);
            }
        }
    }

    // Listens on all addresses; as on Linux, Java sets SO_REUSEADDR on a server socket before it binds.
    public class ServerSocket
    {
        readonly System.Net.Sockets.Socket socket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

        public ServerSocket(int port)
        {
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            DatagramSocket.Wrap(() =>
            {
                socket.Bind(new IPEndPoint(IPAddress.Any, port));
                socket.Listen(50);
            });
        }

        /// <summary>
        /// A plain property: setting it changes nothing, since SO_REUSEADDR is always set before
        /// the bind, whereas Java's setReuseAddress sets the option.
        /// </summary>
        public bool ReuseAddress { get; set; }

        // Milliseconds that Accept waits; 0 waits for ever.
        public int SoTimeout { get; set; }

        public Socket Accept()
        {
            System.Net.Sockets.Socket accepted = null;
            DatagramSocket.Wrap(() =>
            {
                if (SoTimeout > 0 && !socket.Poll(SoTimeout * 1000, SelectMode.SelectRead))
                    return;
                accepted = socket.Accept();
            });
            // A timeout throws a plain InterruptedIOException; Java throws SocketTimeoutException,
            // a subclass of it.
            if (accepted == null)
                throw new Java.IO.InterruptedIOException("Accept timed out");
            return new Socket(accepted);
        }

        public void Close() => socket.Close();
    }

    public class Socket
    {
        readonly System.Net.Sockets.Socket socket;

        internal Socket(System.Net.Sockets.Socket socket)
        {
            this.socket = socket;
            InputStream = new NetworkStream(socket, false);
        }

        public Stream InputStream { get; }

        public void Close() => socket.Close();
    }
}

namespace Android.Media
{
    public enum Stream { VoiceCall = 0, System = 1, Ring = 2, Music = 3 }

    public enum ChannelOut { Mono = 4, Stereo = 12 }

    public enum Encoding { Pcm16bit = 2, Pcm8bit = 3 }

    public enum AudioTrackMode { Static = 0, Stream = 1 }

    // The loudspeaker: every sample written is appended to the file that AUDIOTRACK_FILE names (none: dropped).
    public class AudioTrack
    {
        readonly FileStream output;

        public AudioTrack(Stream streamType, int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat, int bufferSizeInBytes, AudioTrackMode mode)
        {
            var path = Environment.GetEnvironmentVariable("AUDIOTRACK_FILE");
            if (!string.IsNullOrEmpty(path))
                output = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
        }

        /// <summary>
        /// Play, Stop and Flush do nothing here; on Android they start, stop and empty playback.
        /// </summary>
        public void Play() { }

        public int Write(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            if (output != null)
            {
                output.Write(audioData, offsetInBytes, sizeInBytes);
                output.Flush();
            }
            return sizeInBytes;
        }

        public void Stop() { }

        public void Flush() { }

        public void Release() => output?.Dispose();
    }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>
        /// Returns 0, whereas Android's Log.e returns the number of bytes written.
        /// </summary>
        public static int Error(string tag, string msg)
        {
            Console.WriteLine($"E/{tag}: {msg}");
            return 0;
        }
    }
}
