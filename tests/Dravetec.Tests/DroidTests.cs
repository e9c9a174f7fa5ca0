/*
 * Drives the Android app's event loading and audio playback over loopback sockets, with each test
 * playing the server's part on its own. LoadEvents starts the view model's load and polls IsBusy,
 * so the fake server in the first test must already be announcing on another thread. Audio is
 * checked through the file named by AUDIOTRACK_FILE, and notifications through captured console
 * output.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dravetec.Droid;
using Dravetec.ViewModels;
using ServerMessage;
using Xamarin.Forms;
using Xunit;

namespace Dravetec.Tests
{
    [Collection("Ports")]
    public class DroidTests
    {
        static DroidTests()
        {
            // Runs once, before the first test of the class, so every test works with an app that
            // has already been created.
            new MainActivity().PerformCreate(null);
        }

        static async Task<ItemsViewModel> LoadEvents()
        {
            var viewModel = new ItemsViewModel();
            viewModel.LoadItemsCommand.Execute(null);
            // Waits at most 200 times 100 ms, which is 20 seconds. If the load is still busy after
            // that, the view model is returned anyway.
            for (int waited = 0; viewModel.IsBusy && waited < 200; waited++)
                await Task.Delay(100);
            return viewModel;
        }

        [Fact]
        public async Task LoadingFindsTheAnnouncedEventAndItsTwoLanguages()
        {
            var server = Task.Run(() =>
            {
                using (var udp = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 59001)))
                {
                    // Each Receive gives up after 200 ms, so the announce is resent about that
                    // often. After 25 tries without GETDATA the loop ends, and the event data is
                    // sent regardless.
                    udp.Client.ReceiveTimeout = 200;
                    var announce = Encoding.ASCII.GetBytes("TRANSMITING");
                    var sender = new IPEndPoint(IPAddress.Any, 0);
                    for (int tries = 0; tries < 25; tries++)
                    {
                        udp.Send(announce, announce.Length, "127.0.0.1", 59000);
                        try
                        {
                            if (Encoding.ASCII.GetString(udp.Receive(ref sender)) == "GETDATA")
                                break;
                        }
                        catch (SocketException) { }
                    }
                }
                var message = new Message
                {
                    Nombre = "Annual Congress", Descripcion = "<b>Day one</b>", FechaHora = new DateTime(2026, 12, 24, 9, 30, 0),
                    ImagenLenght = 0, Idioma1 = "English", Puerto1 = 50001, Idioma2 = "Spanish", Puerto2 = 50002
                };
                // Returning the send's Task lets Task.Run unwrap it, so awaiting server waits
                // until the data has been written.
                return EventServer.SendEventData(message, new byte[0]);
            });

            var viewModel = await LoadEvents();
            await server;

            var found = Assert.Single(viewModel.EventsItems);
            Assert.Equal("SELECT A LANGUAGE", found.Name);
            Assert.Equal("English", found.Item1.Text);
            Assert.Equal("127.0.0.2:50002", found.Item2.EndPoint.ToString());
            Assert.Equal("Annual Congress", viewModel.EventName);
        }

        [Fact]
        public async Task LoadingWithNoServerSaysThereAreNoEvents()
        {
            var viewModel = await LoadEvents();

            Assert.Equal("There are not available events", Assert.Single(viewModel.EventsItems).Name);
            Assert.Empty(viewModel.Items);
        }

        [Fact]
        public async Task PlayWritesTheChannelsAudioAndStopEndsTheService()
        {
            var file = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("AUDIOTRACK_FILE", file);
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                var audio = DependencyService.Get<IAudioService>();
                Assert.True(audio.Play("127.0.0.2", 50003));
                var samples = new byte[800];
                samples[0] = 7;
                using (var server = new UdpClient())
                {
                    // Two 800-byte datagrams make 1600 bytes. Sending stops once the file holds
                    // that much, or after 50 sends, about 2.5 seconds.
                    for (int sent = 0; sent < 50 && new FileInfo(file).Length < 1600; sent++)
                    {
                        server.Send(samples, samples.Length, "127.0.0.1", 50003);
                        Thread.Sleep(50);
                    }
                }
                audio.Stop();

                var written = File.ReadAllBytes(file);
                Assert.True(written.Length >= 1600);
                // Byte 800 is the first sample of the second datagram, so this checks that the
                // second packet reached the file too.
                Assert.Equal(7, written[800]);
                Assert.Contains("Notification 1: Dravetec Translations: Dravetec Traslations is playing now", output.ToString());
                Assert.Contains("Notification 1 cancelled", output.ToString());
            }
            finally
            {
                Console.SetOut(console);
                Environment.SetEnvironmentVariable("AUDIOTRACK_FILE", null);
            }
        }
    }
}
