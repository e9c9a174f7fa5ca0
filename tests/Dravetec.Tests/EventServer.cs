using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;

namespace Dravetec.Tests
{
    // Plays the event server's part of the protocol: sends the event data to the app's TCP port.
    static class EventServer
    {
        // With a pause, the message goes in two pieces that far apart.
        public static Task SendEventData(object message, byte[] image, int pause = 0)
        {
            return Task.Run(() =>
            {
                var stream = new MemoryStream();
                new BinaryFormatter().Serialize(stream, message);
                using (var client = Connect())
                using (var network = client.GetStream())
                {
                    var data = stream.ToArray();
                    network.Write(BitConverter.GetBytes(data.Length), 0, 4);
                    network.Write(data, 0, 10);
                    Thread.Sleep(pause);
                    network.Write(data, 10, data.Length - 10);
                    network.Write(image, 0, image.Length);
                }
            });
        }

        static TcpClient Connect()
        {
            for (int tries = 0; ; tries++)
            {
                try
                {
                    return new TcpClient("127.0.0.1", 59900);
                }
                catch (SocketException) when (tries < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }
}
