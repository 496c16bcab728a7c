/*
 * Code-behind for a help page that shows the application bar while the page is loaded and hides it
 * again when the user navigates away. When the theme background is not black, it swaps each icon
 * for its alternate "L" image. Its buttons and menu items navigate to the main page or to the
 * About page.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Expenser.Resources;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Controls;

namespace Expenser
{
    public partial class Help : PhoneApplicationPage
    {
        PhoneApplicationService phoneAppService = PhoneApplicationService.Current;

        public Help()
        {
            InitializeComponent();
        }

        private void done_button_Click(object sender, EventArgs e)
        {
            // Navigate rather than GoBack, so the main page is opened as a new entry in the
            // navigation history.
            NavigationService.Navigate(new Uri("/Expenser;component/MainPage.xaml", UriKind.Relative));
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Set the page's application bar to visible.
            ApplicationBar.IsVisible = true;

            //Change icons color if the theme the light
            var backgroundColor = Resources["PhoneBackgroundColor"];
            // The background color's string form is "#FF000000" only for opaque black; any other
            // background, such as a light theme's, switches every icon pair below to its "L"
            // variant.
            if (backgroundColor.ToString() != "#FF000000")
            {
                LogImage.Visibility = Visibility.Collapsed;
                LogImageL.Visibility = Visibility.Visible;

                SettingsImage.Visibility = Visibility.Collapsed;
                SettingsImageL.Visibility = Visibility.Visible;

                ResetImage.Visibility = Visibility.Collapsed;
                ResetImageL.Visibility = Visibility.Visible;

                HomeImage.Visibility = Visibility.Collapsed;
                HomeImageL.Visibility = Visibility.Visible;

                InspectImage.Visibility = Visibility.Collapsed;
                InspectImageL.Visibility = Visibility.Visible;

                DeleteImage.Visibility = Visibility.Collapsed;
                DeleteImageL.Visibility = Visibility.Visible;

                GraphImage.Visibility = Visibility.Collapsed;
                GraphImageL.Visibility = Visibility.Visible;

                ListImage.Visibility = Visibility.Collapsed;
                ListImageL.Visibility = Visibility.Visible;

                DotsImage.Visibility = Visibility.Collapsed;
                DotsImageL.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The query string carries from=help so the About page receives the page it was opened
        /// from.
        /// </summary>
        private void ApplicationBarMenuItem_Click_about(object sender, EventArgs e)
        {
            //Pass querystring parameter
            string from = String.Format("/Expenser;component/AboutPage.xaml?from={0}", "help");

            //Navigate to the  About page
            NavigationService.Navigate(new Uri(from, UriKind.Relative));
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Paired with the Loaded handler, which makes the bar visible again on each return to
            // this page.
            ApplicationBar.IsVisible = false;
        }
    }
}
