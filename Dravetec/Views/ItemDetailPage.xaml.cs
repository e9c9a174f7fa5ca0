/*
 * Shows one item's details: its description rendered as HTML in a web view, its picture built from
 * a byte array, and a button that connects or disconnects the item through App.ItemsPage. The
 * view-model constructor builds the HTML, OnAppearing loads the picture and sets the button label
 * from Item.Connected, and the click handler toggles the connection and flips the label. The
 * parameterless constructor leaves viewModel null, which OnAppearing and the click handler then
 * dereference.
 */
using Dravetec.ViewModels;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravetec.Views
{
    public partial class ItemDetailPage : ContentPage
    {
        ItemDetailViewModel viewModel;
        HtmlWebViewSource htmlDescription;
        ImageSource imageEvent = null;
        public ItemDetailPage()
        {
            InitializeComponent();

            // viewModel is still null here, so the first branch is taken.
            if (viewModel == null || !viewModel.Item.Connected)
            {
                ButtonConnect.Text = "JOIN THIS CHANNEL";
            }
            else
            {
                ButtonConnect.Text = "STOP";
            }
        }
        public ItemDetailPage(ItemDetailViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = this.viewModel = viewModel;

            // Backslashes are stripped, and a null description becomes empty.
            var desc = (viewModel.Item.Description ?? string.Empty).Replace(@"\", string.Empty);
            if (string.IsNullOrEmpty(desc)) desc = "";

           
            // The description is placed inside the body as raw HTML, without escaping.
            desc = ("<BODY style='background-color:#EFEFEF'> " + desc + "</BODY>");
           
            htmlDescription = new HtmlWebViewSource();
            htmlDescription.Html = desc;
            
            ViewDescription.Source = htmlDescription;
            ViewDescription.IsVisible = true;
           
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (viewModel.Item.Picture != null)
            {
                // LoadImage has no await, so it completes at once, having only set the imageEvent
                // field used below.
                await LoadImage(viewModel.Item.Picture);

                ImageEvent.Source = imageEvent;
            }

            if (!viewModel.Item.Connected)
            {
                ButtonConnect.Text = "JOIN THIS CHANNEL";
            }
            else
            {
                ButtonConnect.Text = "STOP";
            }
        }
        async Task LoadImage(byte[] buffer)
        {
            try
            {
                // FromStream takes a factory, so each load opens a fresh MemoryStream over the
                // same buffer.
                imageEvent = ImageSource.FromStream(() => new MemoryStream(buffer));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void ButtonConnect_Clicked(object sender, EventArgs e)
        {
            // The label is chosen from the Connected value read before the call.
            if (!viewModel.Item.Connected)
            {
                App.ItemsPage.Connect(viewModel.Item);
                ButtonConnect.Text = "STOP";
            }
            else
            {
                App.ItemsPage.Disconnect();
                ButtonConnect.Text = "JOIN THIS CHANNEL";
            }
        }
    }
}
