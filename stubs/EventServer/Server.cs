// Stand-in for the event's translation server, which is not part of these sources. It announces itself,
// sends the event data and streams each language's PCM from a WAV file, as the protocol in the app's code
// asks; every value comes from the command line. A line "stop" on standard input ends the channels.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using ServerMessage;

namespace EventServer
{
    static class Server
    {
        const int APP_PORT_LISTENING = 59000;
        const int SERVER_PORT_LISTENING = 59001;
        const int APP_PORT_DATA = 59900;
        const int BUF_SIZE = 800; // 50 ms of 16-bit mono PCM at 8 kHz

        class Language
        {
            public string Name;
            public int Port;
            public byte[] Pcm;
            public UdpClient Socket;
            // The endpoint that sent "CONNECTED", by the app's address.
            public readonly Dictionary<IPAddress, IPEndPoint> Listeners = new Dictionary<IPAddress, IPEndPoint>();
        }

        static Message message;
        static byte[] image;
        static Language[] languages;

        static int Main(string[] args)
        {
            var settings = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                settings[args[i].TrimStart('-')] = args[i + 1];
            string[] required = { "name", "description", "date", "language1", "language2" };
            if (args.Length % 2 != 0 || required.Any(key => !settings.ContainsKey(key)))
            {
                Console.WriteLine("Usage: --name NAME --description HTML --date \"yyyy-MM-dd HH:mm\" [--image FILE]");
                Console.WriteLine("       --language1 NAME:PORT:FILE.wav --language2 NAME:PORT:FILE.wav");
                Console.WriteLine("       [--announce ADDRESS (default 255.255.255.255)] [--bind ADDRESS (default 0.0.0.0)]");
                return 1;
            }
            var bind = IPAddress.Parse(settings.TryGetValue("bind", out var b) ? b : "0.0.0.0");
            var announce = new IPEndPoint(IPAddress.Parse(settings.TryGetValue("announce", out var a) ? a : "255.255.255.255"), APP_PORT_LISTENING);
            image = settings.TryGetValue("image", out var file) ? File.ReadAllBytes(file) : new byte[0];
            languages = new[] { settings["language1"], settings["language2"] }.Select(setting =>
            {
                var parts = setting.Split(new[] { ':' }, 3);
                var port = int.Parse(parts[1]);
                return new Language { Name = parts[0], Port = port, Pcm = ReadPcm(parts[2]), Socket = Bind(bind, port) };
            }).ToArray();
            message = new Message
            {
                Nombre = settings["name"],
                Descripcion = settings["description"],
                FechaHora = DateTime.Parse(settings["date"], CultureInfo.InvariantCulture),
                ImagenLenght = image.Length,
                Idioma1 = languages[0].Name,
                Puerto1 = languages[0].Port,
                Idioma2 = languages[1].Name,
                Puerto2 = languages[1].Port
            };

            var control = Bind(bind, SERVER_PORT_LISTENING);
            control.EnableBroadcast = true;
            Start(() => Announce(control, announce));
            Start(() => Listen(control, (text, sender) =>
            {
                if (text == "GETDATA")
                    Start(() => SendEventData(sender.Address));
            }));
            foreach (var language in languages)
                Start(() => Listen(language.Socket, (text, sender) => Channel(language, text, sender)));

            for (string line; (line = Console.ReadLine()) != null;)
            {
                if (line.Trim() != "stop")
                    continue;
                foreach (var language in languages)
                    lock (language.Listeners)
                    {
                        foreach (var listener in language.Listeners.Values)
                            Send(language.Socket, "STOPED", listener);
                        language.Listeners.Clear();
                    }
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        // The samples of a 16-bit mono 8 kHz WAV file, padded with silence to whole datagrams.
        static byte[] ReadPcm(string file)
        {
            var wav = File.ReadAllBytes(file);
            for (int at = 12, size; at + 8 <= wav.Length; at += 8 + size + (size & 1))
            {
                var id = Encoding.ASCII.GetString(wav, at, 4);
                size = BitConverter.ToInt32(wav, at + 4);
                if (id == "fmt " && (BitConverter.ToInt16(wav, at + 8) != 1 || BitConverter.ToInt16(wav, at + 10) != 1
                    || BitConverter.ToInt32(wav, at + 12) != 8000 || BitConverter.ToInt16(wav, at + 22) != 16))
                    throw new InvalidDataException(file + " is not 16-bit mono PCM at 8 kHz");
                if (id == "data")
                {
                    var pcm = new byte[(size + BUF_SIZE - 1) / BUF_SIZE * BUF_SIZE];
                    Array.Copy(wav, at + 8, pcm, 0, Math.Min(size, wav.Length - at - 8));
                    return pcm;
                }
            }
            throw new InvalidDataException(file + " holds no PCM data");
        }

        static UdpClient Bind(IPAddress address, int port)
        {
            var udp = new UdpClient { ExclusiveAddressUse = false };
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Client.Bind(new IPEndPoint(address, port));
            return udp;
        }

        static void Start(ThreadStart work) => new Thread(work) { IsBackground = true }.Start();

        static void Send(UdpClient udp, string text, IPEndPoint to)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            udp.Send(bytes, bytes.Length, to);
            Console.WriteLine($"Sent {text} to {to}");
        }

        static void Announce(UdpClient control, IPEndPoint to)
        {
            Console.WriteLine($"Sending TRANSMITING to {to} every second");
            var bytes = Encoding.ASCII.GetBytes("TRANSMITING");
            for (; ; Thread.Sleep(1000))
                control.Send(bytes, bytes.Length, to);
        }

        static void Listen(UdpClient udp, Action<string, IPEndPoint> received)
        {
            for (; ; )
            {
                var sender = new IPEndPoint(IPAddress.Any, 0);
                string text;
                try
                {
                    text = Encoding.ASCII.GetString(udp.Receive(ref sender));
                }
                catch (SocketException)
                {
                    continue; // an ICMP "port unreachable" from an earlier send
                }
                Console.WriteLine($"Received {text} from {sender} on port {((IPEndPoint)udp.Client.LocalEndPoint).Port}");
                received(text, sender);
            }
        }

        // The app opens its port right after asking, so the connection is tried for a few seconds.
        static void SendEventData(IPAddress app)
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, message);
            var data = BitConverter.GetBytes((int)stream.Length).Concat(stream.ToArray()).Concat(image).ToArray();
            for (int attempt = 0; attempt < 20; attempt++)
            {
                try
                {
                    using (var tcp = new TcpClient())
                    {
                        tcp.Connect(app, APP_PORT_DATA);
                        tcp.GetStream().Write(data, 0, data.Length);
                    }
                    Console.WriteLine($"Sent the event data ({stream.Length} bytes) and the image ({image.Length} bytes) to {app}:{APP_PORT_DATA}");
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(250);
                }
            }
            Console.WriteLine($"Could not connect to {app}:{APP_PORT_DATA}");
        }

        static void Channel(Language language, string text, IPEndPoint sender)
        {
            lock (language.Listeners)
            {
                if (text == "CONNECTED" && !language.Listeners.ContainsKey(sender.Address))
                {
                    language.Listeners[sender.Address] = sender;
                    Start(() => Stream(language, sender));
                }
                else if (text == "DISCONNECTED")
                    language.Listeners.Remove(sender.Address);
            }
        }

        // Sends the language's PCM to the app's address at the language's port, from the start again when it ends.
        static void Stream(Language language, IPEndPoint listener)
        {
            var to = new IPEndPoint(listener.Address, language.Port);
            Console.WriteLine($"Streaming {language.Name} to {to}");
            for (int at = 0; ; at = (at + BUF_SIZE) % language.Pcm.Length, Thread.Sleep(50))
            {
                lock (language.Listeners)
                    if (!language.Listeners.TryGetValue(listener.Address, out var current) || current != listener)
                        break;
                language.Socket.Client.SendTo(language.Pcm, at, BUF_SIZE, SocketFlags.None, to);
            }
            Console.WriteLine($"Stopped streaming {language.Name} to {to}");
        }
    }
}
