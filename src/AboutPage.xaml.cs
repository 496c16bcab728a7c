/*
 * Shows the about page and handles its app-bar actions. The "from" query value read on load
 * decides whether Done returns to Help or to MainPage, and the same value is forwarded to the
 * change-log page. The purchase button opens the Marketplace detail task. The app bar is shown on
 * load and hidden on leaving.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace Expenser
{
    public partial class AboutPage : PhoneApplicationPage
    {
        /// <summary>
        /// Null until Loaded runs; any value other than "help" sends Done to MainPage.
        /// </summary>
        string sendingPage;
        public AboutPage()
        {
            InitializeComponent();
        }

        private void ApplicationBarIconButton_Click_done(object sender, EventArgs e)
        {
            if (sendingPage == "help")
            {
                NavigationService.Navigate(new Uri("/Expenser;component/Help.xaml", UriKind.Relative));
            }
            else
            {
                NavigationService.Navigate(new Uri("/Expenser;component/MainPage.xaml", UriKind.Relative));
            }
        }

        private void purchaseButton_Click(object sender, RoutedEventArgs e)
        {
            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
            marketplaceDetailTask.Show();
        }

        private void ApplicationBarMenuItem_Click_changes(object sender, EventArgs e)
        {
            // Forwards the origin unchanged, so with "help" the URI ends in ?from=help.
            string nextPage = String.Format("/Expenser;component/ChangeLogPage.xaml?from={0}", sendingPage);
            NavigationService.Navigate(new Uri(nextPage, UriKind.Relative));
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            sendingPage = NavigationContext.QueryString["from"];
            this.ApplicationBar.IsVisible = true;
        
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            this.ApplicationBar.IsVisible = false;
            
        }

    }
}
