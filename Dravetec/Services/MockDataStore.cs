/*
 * Keeps an in-memory list of items filled by discovering event servers on the local network.
 * InitializeAsync runs once until reset: it creates fresh lists and runs StartListening. That loop
 * takes UDP datagrams for about five seconds, answers each new sender that announces itself, and
 * pulls that sender's items through INetworkServices. Every data method awaits InitializeAsync
 * first, so the first call of any of them waits out the whole discovery window. The isListening
 * flag is shared with a timer thread that ends the loop.
 */
using Dravetec.Models;
using ServerMessage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Dravetec.Services
{
    public class MockDataStore : IDataStore<Item>
    {
        //PORTS
        const int SERVER_PORT_SENDING = 59000;
        /// <summary>
        /// SERVER_PORT_SENDING is the local UDP port bound to receive announcements;
        /// SERVER_PORT_LISTENING is the remote port the GETDATA reply is sent to.
        /// </summary>
        const int SERVER_PORT_LISTENING = 59001;

        private UdpClient udpClient;

        /// <summary>
        /// isInitialized gates InitializeAsync; isListening is written by the timer thread and read
        /// by the receive loop.
        /// </summary>
        private bool isInitialized;
        private bool isListening;

        /// <summary>
        /// servers records each sender address already seen, so a repeated announcement from the
        /// same host adds no second pair of items.
        /// </summary>
        private List<Item> items;
        private List<IPAddress> servers;

        public async Task<bool> AddItemAsync(Item item)
        {
            await InitializeAsync();

            items.Add(item);

            return await Task.FromResult(true);
        }

        public async Task<bool> UpdateItemAsync(Item item)
        {
            await InitializeAsync();

            // An unmatched Id gives null, so Remove does nothing and the item is simply added; a
            // matched item ends up at the end of the list.
            var oldItem = items.Where((Item arg) => arg.Id == item.Id).FirstOrDefault();
            items.Remove(oldItem);
            items.Add(item);

            return await Task.FromResult(true);
        }

        public async Task<bool> DeleteItemAsync(Item item)
        {
            await InitializeAsync();

            var toRemove = items.Where((Item arg) => arg.Id == item.Id).FirstOrDefault();
            items.Remove(toRemove);

            return await Task.FromResult(true);
        }

        public async Task<Item> GetItemAsync(string id)
        {
            await InitializeAsync();

            return await Task.FromResult(items.FirstOrDefault(s => s.Id == id));
        }

        public async Task<IEnumerable<Item>> GetItemsAsync(bool forceRefresh = false)
        {
            // Clearing the flag makes InitializeAsync rebuild both lists and run a new discovery,
            // dropping items added by earlier calls.
            if (forceRefresh)
                isInitialized = false;

            await InitializeAsync();

            return await Task.FromResult(items);
        }

        public Task<bool> PullLatestAsync()
        {
            return Task.FromResult(true);
        }

        public Task<bool> SyncAsync()
        {
            return Task.FromResult(true);
        }

        public async Task InitializeAsync()
        {
            if (isInitialized)
                return;
            items = new List<Item>();
            servers = new List<IPAddress>();
            this.isListening = true;
            // StartNew gives a task wrapping StartListening's task; because StartListening runs
            // its whole loop before returning, this await ends only once listening has stopped.
            await Task.Factory.StartNew(StartListening);

            isInitialized = true;
        }

        /// <summary>
        /// Counts down one second per sleep, so the argument 5 clears isListening after about five
        /// seconds.
        /// </summary>
        private void TimeOut(Object seconds)
        {
            var sec = (int)seconds;
            while(sec > 0)
            {
                sec--;
                Thread.Sleep(1000);
            }
            this.isListening = false;
        }


        private Task<bool> StartListening()
        {
            Thread th = new Thread(new ParameterizedThreadStart(TimeOut));
            th.Start(5);


            IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, SERVER_PORT_SENDING);
            udpClient = new UdpClient(RemoteIpEndPoint);
            // Receive gives up after 2.5 s with a TimedOut error, so the loop rechecks isListening
            // at least that often and stops within about 2.5 s of the timer running out.
            udpClient.Client.ReceiveTimeout = 2500;
            udpClient.EnableBroadcast = true;
            while (this.isListening)
            {
                try
                {
                    Byte[] receiveBytes = udpClient.Receive(ref RemoteIpEndPoint);

                    // The address is recorded before the content is checked, so a host whose first
                    // datagram is not the announcement is ignored afterwards as well.
                    if (!servers.Contains(RemoteIpEndPoint.Address))
                    {
                        servers.Add(RemoteIpEndPoint.Address);
                        string returnData = Encoding.ASCII.GetString(receiveBytes);
                        // Only the exact ASCII text TRANSMITING triggers the request; any other
                        // content is dropped.
                        if (returnData == "TRANSMITING")
                        {

                            IPEndPoint clientEndPoint = new IPEndPoint(RemoteIpEndPoint.Address, SERVER_PORT_LISTENING);
                            receiveBytes = Encoding.ASCII.GetBytes("GETDATA");
                            udpClient.Send(receiveBytes, receiveBytes.Length, clientEndPoint);

                            try
                            {
                                // The TCP fetch runs inside the loop and blocks it, so time spent
                                // there counts against the listening window; port 59900 is passed
                                // along with the sender's address.
                                List<Item> retItems = DependencyService.Get<INetworkServices>().GetServerMessage(RemoteIpEndPoint.Address.ToString(), 59900);
                                if (retItems != null)
                                {
                                    items.AddRange(retItems);
                                }
                            }
                            catch (Exception exMsg)
                            {
                                Console.WriteLine(exMsg.Message);
                            }
                        }
                    }

                }
                catch (ObjectDisposedException)
                {
                    //Occurred because the socket was terminated...
                }
                catch (SocketException e)
                {
                    switch (e.SocketErrorCode)
                    {
                        // Timeouts are expected whenever no datagram arrives within 2.5 s and only
                        // let the loop test isListening again; any other socket error propagates
                        // out of InitializeAsync.
                        case SocketError.TimedOut:
                            break;
                        default:
                            {
                                Console.WriteLine(e.Message);
                                throw e;
                            }
                    }
                }

            }

            th.Abort();
            th = null;
            // Releases the UDP port so the next discovery can bind it again.
            udpClient.Close();
            return Task.FromResult(true);
        }

        private class UdpState
        {
            public UdpClient Udp { get; set; }
            public IPEndPoint EndPoint { get; set; }
        }
    }
}
