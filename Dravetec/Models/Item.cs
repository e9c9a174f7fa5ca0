/*
 * One selectable translation channel. Text, Description and Connected raise change notifications
 * through SetProperty. The other properties are plain auto-properties, filled in by NetworkService
 * from the server message.
 */
using System.Net;

namespace Dravetec.Models
{
    public class Item : BaseDataObject
    {
        bool connected;
        string text = string.Empty;
        string description = string.Empty;

        public Item()
        {
        }

        public string Text
        {
            get { return text; }
            set { SetProperty(ref text, value); }
        }

        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }

        public string Date { get; set; }
        public byte[] Picture { get; set; }
        public string EventName { get; set; }
        public IPEndPoint EndPoint { get; set; }

        /// <summary>
        /// Returns the item itself, so a binding can take the whole object as its value; the setter
        /// discards whatever is assigned.
        /// </summary>
        public Item Me
        {
            get { return this; }
            set { }
        }

        public bool Connected
        {
            get { return connected; }
            set { SetProperty(ref connected, value); }
        }

        public string Icon { get; set; }
    }
}
