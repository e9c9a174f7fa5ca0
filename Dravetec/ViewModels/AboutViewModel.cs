/*
 * Supplies fixed texts for the About page (title, app name and version) and a command that opens
 * the event website.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using System.Net.Sockets;
using Dravetec.Services;
using Dravetec.Models;
using ServerMessage;

namespace Dravetec.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public AboutViewModel()
        {
            Title = "Dravetec Translations";
            AppName = "Dravetec Connect";
            AppVersion = "1.0";
            // Device.OpenUri hands the address to the platform, which opens it outside the app.
            OpenWebCommand = new Command(() => Device.OpenUri(new Uri("http://www.eventlanguage.example")));

        }
        public ICommand OpenWebCommand { get; }
    }
}
