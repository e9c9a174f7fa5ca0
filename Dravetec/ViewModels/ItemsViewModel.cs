/*
 * Loads discovered items into bindable collections for an event list. LoadItemsCommand runs
 * ExecuteLoadItemsCommand, which forces the data store to rediscover and replaces Items with a
 * single reset. It then builds EventsItems as one Event: either the first two items as a pair of
 * languages, or a hidden placeholder when nothing was found. Errors are reported through a
 * MessagingCenter alert.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravetec.Helpers;
using Dravetec.Models;

using Plugin.Connectivity;
using Xamarin.Forms;

namespace Dravetec.ViewModels
{
    public class ItemsViewModel : BaseViewModel
    {
        public ObservableRangeCollection<Item> Items { get; set; }
        public Command LoadItemsCommand { get; set; }

        public ObservableRangeCollection<Event> EventsItems { get; set; }
        public string EventName { get; set; }
        public bool ItemsExists { get; set; }

        public ItemsViewModel()
        {
            Title = "Search Events";
            Items = new ObservableRangeCollection<Item>();
            EventsItems = new ObservableRangeCollection<Event>();
            EventName = "SELECT AN EVENT";

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            ItemsExists = false;
        }

        async Task ExecuteLoadItemsCommand()
        {
            // Skips overlapping runs and runs made while offline; IsBusy is cleared in finally, so
            // a failed load does not block later ones.
            if (IsBusy)
                return;


            if (!CrossConnectivity.Current.IsConnected)
            {
                return;
            }

            IsBusy = true;

            try
            {
                Console.WriteLine("Start load items" + DateTime.Now);
                // Passing true resets the store, so each load waits for a fresh discovery lasting
                // several seconds.
                var items = await DataStore.GetItemsAsync(true);
                Console.WriteLine("End load items" + DateTime.Now);
                
                Items.ReplaceRange(items);

                List<Event> list = new List<Event>();

                if(Items.Count > 0)
                {
                    // Only the first event is shown, and Items[1] is taken as its second language,
                    // matching the two items GetServerMessage adds per message; EventName and
                    // ItemsExists change without raising notifications.
                    ItemsExists = true;
                    EventName = Items[0].EventName;
                    list.Add(new Event { Name = "SELECT A LANGUAGE", Item1 = Items[0], Item2 = Items[1], Visible = true});
                }
                else
                {
                    EventName = "SELECT AN EVENT";
                    ItemsExists = false;
                    list.Add(new Event { Name = "There are not available events", Visible = false });
                }
                
                EventsItems.ReplaceRange(list);
            }
            catch (Exception ex)
            {
                // The alert is sent under the key "message"; subscribers to that key decide how it
                // appears, and OnCompleted is left null.
                MessagingCenter.Send(new MessagingCenterAlert
                {
                    Title = "Error",
                    Message = "Unable to load items.",
                    Cancel = "OK"
                }, "message");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }

    /// <summary>
    /// Pairs a caption with the two language items of one event; Visible is false for the
    /// placeholder that has no items.
    /// </summary>
    public class Event
    {
        public string Name { get; set; }
        public Item Item1 { get; set; }
        public Item Item2 { get; set; }
        public Boolean Visible { get; set; }
    }
}
