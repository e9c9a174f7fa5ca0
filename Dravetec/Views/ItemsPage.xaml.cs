/*
 * A page that lists items from ItemsViewModel and plays audio from one item at a time. Tapping an
 * item's button records that button and opens a detail page for its Item. Connect greys the button
 * and sends "CONNECTED" over UDP to the item's endpoint. It then starts a receive loop and asks
 * IAudioService to play from that address and port. Disconnect undoes each of these steps, sends
 * "DISCONNECTED" and returns to the root page. The connected flag, currentItem and udpClient are
 * the state shared between these steps and the receive callbacks.
 */
using Dravetec.Models;
using Dravetec.ViewModels;
using Plugin.Connectivity;
using Plugin.Toasts;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravetec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemsPage : ContentPage
    {
        /// <summary>
        /// Connect sends from this client and Receive reads from it. Disconnect replaces it with a
        /// fresh client, which it closes after its single send.
        /// </summary>
        UdpClient udpClient;
        /// <summary>
        /// Only seeds the endpoint passed to EndReceive, which overwrites it with the sender's
        /// endpoint.
        /// </summary>
        const int SERVER_PORT_LISTENING = 59001;
        ItemsViewModel viewModel;
        Item currentItem;
        /// <summary>
        /// Set to true by Connect and cleared by Disconnect. StartListening checks it, so the
        /// receive loop stops once it is false. Disconnect checks it, so a second call does
        /// nothing.
        /// </summary>
        bool connected = false; 

        /// <summary>
        /// Connect and Disconnect find the button for currentItem here by comparing ItemData.
        /// </summary>
        System.Collections.Generic.List<CustomButton> languagesButtons;

        public ItemsPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new ItemsViewModel();

            languagesButtons = new System.Collections.Generic.List<CustomButton>(); 
            
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
            // Pairs with the subscription in OnAppearing, so the handler is not attached twice
            // when the page appears again.
            CrossConnectivity.Current.ConnectivityChanged -= Current_ConnectivityChanged;
        }


        private void Current_ConnectivityChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs e)
        {

            // Warns when the connection drops or Wi-Fi is no longer among the active connection
            // types.
            if (!e.IsConnected || !CrossConnectivity.Current.ConnectionTypes.Contains(Plugin.Connectivity.Abstractions.ConnectionType.WiFi))
            {
                ShowToast(new NotificationOptions()
                {
                    Description = "Network error. Please connect to the event's network again",
                    IsClickable = true,
                    ClearFromHistory = false,
                    DelayUntil = DateTime.Now.AddSeconds(5)
                }) ;
               
            }
            
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            (sender as ListView).SelectedItem = null;
        }

        /// <summary>
        /// Does not load items itself. While not connected, it starts the list's refresh indicator
        /// and waits 8 seconds. The refresh button comes back only if the view model is still empty
        /// after that wait.
        /// </summary>
        async void RefreshEvents()
        {
            btnRefresh.IsVisible = false; 
            if (!connected) {
                listEvents.BeginRefresh();
                await Task.Delay(8000);
                Console.WriteLine("End await" + DateTime.Now);
            }
            
            if (viewModel.Items.Count == 0)
            {
                btnRefresh.IsVisible = true; 
            }
        }
        void Refresh_Clicked(object sender, EventArgs e)
        {
            RefreshEvents();
        }


        protected override bool OnBackButtonPressed()
        {
            // Leaving the root page while connected ends the session. Going back from a pushed
            // page keeps it.
            if (Navigation.NavigationStack.Count==1 && connected)
            {
                Disconnect(); 
            } 
            return base.OnBackButtonPressed();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
            // Refreshes only when on Wi-Fi and the list is empty, so returning to the page does
            // not reload existing items.
            if (!CrossConnectivity.Current.IsConnected || !CrossConnectivity.Current.ConnectionTypes.Contains(Plugin.Connectivity.Abstractions.ConnectionType.WiFi))
            {
                ShowToast(new NotificationOptions()
                {
                    Description = "You are not connected with the network",
                    IsClickable = true,
                    ClearFromHistory = false,
                    DelayUntil = DateTime.Now.AddSeconds(5)
                }) ;
               
            }
            else if (viewModel.Items.Count == 0)
            {
                RefreshEvents();
            }
            Logo.Focus();
        }
        
        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;
            ((ListView)sender).SelectedItem = null;
        }

        async void About_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AboutPage());
        }

        private void btnStop_Clicked(object sender, EventArgs e)
        {
            if (connected)
                Disconnect(); 
        }

        async void ItemButton_Clicked(object sender, EventArgs e)
        {
            CustomButton buttonselected = sender as CustomButton;
            // Connect can only find a button that was recorded here. The Contains check stops
            // repeated taps from adding duplicates.
            if (!languagesButtons.Contains(buttonselected))
                languagesButtons.Add(buttonselected);

            Item _item = buttonselected.ItemData;
            if (_item == null)
                return;

            await Navigation.PushAsync(new ItemDetailPage(new ItemDetailViewModel(_item)));
        }

        /// <summary>
        /// Returns true once the message is sent and playback is requested. Any exception makes it
        /// return false.
        /// </summary>
        public bool Connect(Item item)
        {
            try
            {
                // Only one item is connected at a time. Tearing down the previous session also
                // pops to the root page.
                if (connected)
                {
                    Disconnect();
                }
                // Must be set before StartListening, which arms a receive only while connected.
                connected = true;
                currentItem = item;
                currentItem.Connected = true;

                CustomButton buttonselected = languagesButtons.Where(x => x.ItemData == currentItem).FirstOrDefault();
                buttonselected.ChangeColor(Color.FromHex("#8a8a8a"), Color.FromHex("#8a8a8a"));
                buttonselected.BackgroundColor = Color.FromHex("#8a8a8a");
                btnStop.IsVisible = true;
                IPEndPoint server = currentItem.EndPoint;


                udpClient = new UdpClient();
                byte[] SendingBuffer = Encoding.ASCII.GetBytes("CONNECTED");
                udpClient.Send(SendingBuffer, SendingBuffer.Length, currentItem.EndPoint);
                StartListening();

                // The audio stream uses the same address and port that received "CONNECTED".
                DependencyService.Get<IAudioService>().Play(server.Address.ToString(), server.Port);
                return true;
            }
            catch (Exception) {
                return false; 
            }
        }

        public void Disconnect()
        {
            // Does nothing when not connected, so the stop button, the back button and a "STOPED"
            // message can all call it.
            if (connected)
            {
                connected = false;
                currentItem.Connected = false;
                CustomButton buttonselected = languagesButtons.Where(x => x.ItemData == currentItem).FirstOrDefault();
                buttonselected.ChangeColor(Color.FromHex("#EF7F00"), Color.FromHex("#F7AC00"));
                buttonselected.BackgroundColor = Color.FromHex("#00000000");
                btnStop.IsVisible = false;
                DependencyService.Get<IAudioService>().Stop();
                udpClient = new UdpClient();
                byte[] SendingBuffer = Encoding.ASCII.GetBytes("DISCONNECTED");
                udpClient.Send(SendingBuffer, SendingBuffer.Length,  currentItem.EndPoint);
                udpClient.Close();  
                Navigation.PopToRootAsync();
            }
        }

        /// <summary>
        /// Fire-and-forget, so callers do not wait for the toast.
        /// </summary>
        async void ShowToast(INotificationOptions options)
        {
            await DependencyService.Get<IToastNotificator>().Notify(options);
        }



        /// <summary>
        /// Arms one asynchronous receive. Receive calls this again after each datagram, so the loop
        /// continues until connected is false.
        /// </summary>
        void StartListening()
        {
            if (connected) {
                udpClient.BeginReceive(Receive, new object());
            }
        }


        private void Receive(IAsyncResult ar)
        {

            try
            {
                IPEndPoint ip = new IPEndPoint(IPAddress.Any, SERVER_PORT_LISTENING);
                byte[] bytes = udpClient.EndReceive(ar, ref ip);
                
                // Only "STOPED" from the current item's server address ends the session. The same
                // text from another host, or any other datagram, is ignored and the loop
                // continues.
                if (ip.Address.Equals(currentItem.EndPoint.Address) && Encoding.ASCII.GetString(bytes) == "STOPED")
                {
                    Disconnect();
                    Navigation.PopToRootAsync(); 
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException e)
            {
                // Timeouts are ignored and listening resumes. Any other socket error closes the
                // client and rethrows on the callback thread.
                if (e.SocketErrorCode != SocketError.TimedOut)
                {
                    udpClient.Close();
                    throw e;
                }
            }
            // Re-arms after each handled datagram and after a swallowed ObjectDisposedException.
            // Once disconnected, the call does nothing.
            StartListening();
            
        }

        private void Label_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change on the label copies the view model's EventName into the title.
            TitleLabel.Text = viewModel.EventName; 
        }

        private void btnRefresh_Clicked(object sender, EventArgs e)
        {
            RefreshEvents(); 
        }
    }
}
