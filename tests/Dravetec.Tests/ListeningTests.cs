using Android.OS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Dravetec.Droid;
using Dravetec.Models;
using Dravetec.ViewModels;
using Dravetec.Views;
using Xamarin.Forms;
using Xunit;

namespace Dravetec.Tests
{
    // The app started from MainActivity, with the test playing the event server on 127.0.0.2.
    [Collection("Ports")]
    public class ListeningTests
    {
        /// <summary>
        /// These are instance fields because xUnit builds a new instance for every test, so each
        /// test gets fresh items and Connected does not carry over.
        /// </summary>
        readonly Item english = Language("English", 50010);
        readonly Item spanish = Language("Spanish", 50011);
        ItemsPage page;

        static Item Language(string name, int port) =>
            new Item { Text = name, EventName = "Annual Congress", EndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.2"), port) };

        // Starts the app, taps START and shows the event as a load does, on the app's main thread.
        void StartApp() => Looper.MainLooper.Send(_ =>
        {
            new MainActivity().PerformCreate(null);
            var start = ((NavigationPage)Application.Current.MainPage).CurrentPage;
            ((IButtonController)start.FindByName<Button>("btnStart")).SendClicked();
            page = App.ItemsPage;
            ((ItemsViewModel)page.BindingContext).EventsItems.ReplaceRange(new[] { new Event { Name = "SELECT A LANGUAGE", Item1 = english, Item2 = spanish, Visible = true } });
        }, null);

        // Taps the language's button in the list, then the button on the language's page.
        Button Join(Item item)
        {
            Button button = null;
            Looper.MainLooper.Send(_ =>
            {
                // Single holds because StartApp leaves exactly one event in the list. The button
                // is then picked by reference to the item it carries.
                var row = ((ITemplatedItemsView<Cell>)page.FindByName<ListView>("listEvents")).TemplatedItems.OfType<ViewCell>().Single();
                ((IButtonController)Elements(row.View).OfType<CustomButton>().Single(b => b.ItemData == item)).SendClicked();
                // The first tap opens the language's detail page, which is taken from the top of
                // the navigation stack. Its connect button is returned so tests can read its text
                // and tap it again.
                button = ((ItemDetailPage)page.Navigation.NavigationStack.Last()).FindByName<Button>("ButtonConnect");
                ((IButtonController)button).SendClicked();
            }, null);
            return button;
        }

        static void Tap(Button button) => Looper.MainLooper.Send(_ => ((IButtonController)button).SendClicked(), null);

        /// <summary>
        /// Walks the element and all its logical descendants depth first, parent before children,
        /// so buttons nested anywhere in the cell are found.
        /// </summary>
        static IEnumerable<Element> Elements(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Elements));

        static UdpClient Server(Item item)
        {
            var server = new UdpClient { ExclusiveAddressUse = false };
            // ReuseAddress, with ExclusiveAddressUse off, lets the bind succeed even when another
            // socket already uses the same port.
            server.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            server.Client.Bind(item.EndPoint);
            // A receive that gets nothing within 5 seconds throws instead of hanging the test.
            server.Client.ReceiveTimeout = 5000;
            return server;
        }

        static string Receive(UdpClient server, out IPEndPoint from)
        {
            from = new IPEndPoint(IPAddress.Any, 0);
            return Encoding.ASCII.GetString(server.Receive(ref from));
        }

        [Fact]
        public void JoinSendsConnectedAndPlaysTheChannel()
        {
            var file = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("AUDIOTRACK_FILE", file);
            using (var server = Server(english))
            {
                StartApp();
                var button = Join(english);
                try
                {
                    Assert.Equal("CONNECTED", Receive(server, out var app));
                    var samples = new byte[800];
                    samples[1] = 9;
                    // Samples go to the app's address at the language's port, not to the port that
                    // CONNECTED came from. One 800-byte datagram is enough, so sending stops once
                    // the file holds 800 bytes or after 50 sends.
                    for (int sent = 0; sent < 50 && new FileInfo(file).Length < 800; sent++, Thread.Sleep(50))
                        server.Send(samples, samples.Length, new IPEndPoint(app.Address, english.EndPoint.Port));

                    Assert.Equal(9, File.ReadAllBytes(file)[1]);
                    Assert.Equal("STOP", button.Text);
                    Assert.True(english.Connected);
                    Assert.True(page.FindByName<Button>("btnStop").IsVisible);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("AUDIOTRACK_FILE", null);
                    // This runs even when an assert fails, so the variable is cleared and the
                    // joined button, which shows STOP, is tapped once more.
                    Tap(button);
                }
            }
        }

        [Fact]
        public void JoiningAnotherLanguageLeavesTheFirstAndStopLeavesTheChannel()
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                using (var first = Server(english))
                using (var second = Server(spanish))
                {
                    StartApp();
                    Join(english);
                    Assert.Equal("CONNECTED", Receive(first, out _));
                    // Joining a second language must first send DISCONNECTED to the first
                    // channel's server, and then CONNECTED to the second.
                    Join(spanish);
                    Assert.Equal("DISCONNECTED", Receive(first, out _));
                    Assert.Equal("CONNECTED", Receive(second, out _));

                    Tap(page.FindByName<Button>("btnStop"));

                    Assert.Equal("DISCONNECTED", Receive(second, out _));
                    Assert.False(spanish.Connected);
                    Assert.False(page.FindByName<Button>("btnStop").IsVisible);
                    Assert.Single(page.Navigation.NavigationStack);
                    // TrimEnd drops the trailing newline, so the cancellation must be the last
                    // line written to the console.
                    Assert.EndsWith("Notification 1 cancelled", output.ToString().TrimEnd());
                }
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void StopedFromTheChannelsServerLeavesTheChannel()
        {
            using (var server = Server(english))
            using (var other = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.3"), 0)))
            {
                StartApp();
                Join(english);
                Assert.Equal("CONNECTED", Receive(server, out var app));
                var stoped = Encoding.ASCII.GetBytes("STOPED");

                other.Send(stoped, stoped.Length, app);
                Thread.Sleep(300);
                Assert.True(english.Connected);

                // The same datagram from the channel's own server makes the app answer
                // DISCONNECTED and leave.
                server.Send(stoped, stoped.Length, app);
                Assert.Equal("DISCONNECTED", Receive(server, out _));
                Assert.False(english.Connected);
            }
        }
    }
}
