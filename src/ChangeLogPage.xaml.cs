using Microsoft.Phone.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Expenser
{
    public partial class ChangeLogPage : PhoneApplicationPage
    {
        /// <summary>
        /// Holds the "from" query value so the about page can open on the panel the user came from.
        /// </summary>
        string sendingPage;

        public ChangeLogPage()
        {
            InitializeComponent();
        }
        #region Events
        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // return to the pivot page sent with a query indicating which page to jump to
            string theURL = string.Format("/Expenser;component/AboutPage.xaml?from={0}", sendingPage);
            NavigationService.Navigate(new Uri(theURL, UriKind.Relative));
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // query PivotPage to find out what panel to show initially
            sendingPage = NavigationContext.QueryString["from"];
            // Shown on load and hidden on leaving, so the application bar is visible only while
            // this page is active.
            this.ApplicationBar.IsVisible = true;
        }
        #endregion


        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            this.ApplicationBar.IsVisible = false;
        }

    }
}
