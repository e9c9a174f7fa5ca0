/*
 * Base for the view models: exposes the registered item store and the IsBusy and Title values,
 * raising changes through ObservableObject's SetProperty.
 */
using Xamarin.Forms;
using Dravetec.Services;
using Dravetec.Models;
using Dravetec.Helpers;

namespace Dravetec.ViewModels
{
    public class BaseViewModel : ObservableObject
    {
        /// <summary>
        /// Resolved through DependencyService on each access rather than stored in a field.
        /// </summary>
        public IDataStore<Item> DataStore => DependencyService.Get<IDataStore<Item>>();

        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        bool isBusy = false;
        string title = string.Empty;
    }
}
