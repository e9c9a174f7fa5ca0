/*
 * Builds the app: MockDataStore is registered for DependencyService lookups, each "message"
 * MessagingCenterAlert shows as an alert on MainPage and then runs its OnCompleted, and the first
 * screen is StartPage inside a NavigationPage.
 */
using Dravetec.Helpers;
using Dravetec.Services;
using Dravetec.Views;
using Xamarin.Forms;

namespace Dravetec
{
    public partial class App : Application
    {
        public const int NOTIFICATION = 1;

        public static ItemsPage ItemsPage { get; set; }

        public App()
        {
            InitializeComponent();

            DependencyService.Register<MockDataStore>();
            MessagingCenter.Subscribe<MessagingCenterAlert>(this, "message", async alert =>
            {
                await MainPage.DisplayAlert(alert.Title, alert.Message, alert.Cancel);
                alert.OnCompleted?.Invoke();
            });

            MainPage = new NavigationPage(new StartPage());
        }
    }
}
