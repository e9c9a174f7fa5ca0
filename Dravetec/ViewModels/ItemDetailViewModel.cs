/*
 * Holds one item for a detail page, titles the page with the item's text, and keeps a quantity
 * that starts at 1.
 */
using Dravetec.Models;
using Dravetec.ViewModels;
using Xamarin.Forms;
using Plugin.Connectivity;
using ServerMessage;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;

namespace Dravetec.ViewModels
{
    public class ItemDetailViewModel : BaseViewModel
    {
        private int quantity = 1;


        public ItemDetailViewModel(Item item = null)
        {
            // Title stays null when no item is given, since the parameter defaults to null.
            Title = item?.Text;
            Item = item;
        }

        public Item Item { get; set; }
        public int Quantity
        {
            get { return quantity; }
            set { SetProperty(ref quantity, value); }
        }

    }
}
