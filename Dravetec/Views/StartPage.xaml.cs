/*
 * Start screen with no navigation bar. Pressing start creates the items page, stores it in
 * App.ItemsPage, and makes it the app's root inside a new NavigationPage, replacing this page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravetec.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StartPage : ContentPage
	{
		public StartPage()
		{
			InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
           
        }

        void btnStart_Clicked(object sender, EventArgs e)
        {
            ItemsPage itemsPage = new ItemsPage();
            App.ItemsPage = itemsPage;
            Application.Current.MainPage = new NavigationPage(itemsPage);
        }
    }
}
