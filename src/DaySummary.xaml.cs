/*
 * Shows one day's expenses, with the day given in the query string, either as a list or as a bar
 * chart of per-category totals. On load the title is built from the day value. The stored file
 * names are then sorted, parsed for that day and reversed into the bound collection. The same list
 * goes to GraphValuesComputer with a maximum bar length of 275. BindGraphBars enlarges short bars
 * and copies the eight slots onto fixed, named text blocks and rectangles. The graph and list app
 * bar buttons toggle the chart canvas so that only one of the two is enabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Collections.ObjectModel;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using Microsoft.Phone.Shell;

namespace Expenser
{
    public partial class DaySummary : PhoneApplicationPage
    {
        FilenameParser parser = new FilenameParser();
        private ObservableCollection<Expense> expensesCollection = new ObservableCollection<Expense>();
        string dayValue;
        System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
        /// <summary>
        /// Replaced on each BindList call by the result from the computer.
        /// </summary>
        ItemGraphBars graphBars = new ItemGraphBars();
        GraphValuesComputer computer = new GraphValuesComputer();


        public DaySummary()
        {
            InitializeComponent();
        }         
       
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            //retrieve passed values 
            ApplicationBar.IsVisible = true;

            // Throws if the day parameter is missing; SetPageTitleText also needs the value to
            // hold at least eight digits.
            dayValue = NavigationContext.QueryString["day"];
            SetPageTitleText();
            // Clearing first stops the list from filling up twice when Loaded fires again on a
            // return to the page.
            expensesCollection.Clear();
            BindList();
        }
        
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            ApplicationBar.IsVisible = false; 
        }

        private void BindList()
        {
            //Bind the Expenditure List
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                //Read all the files in storage.
                string[] filenames = store.GetFileNames();
                //Sort raw filenames ASC by day
                Array.Sort(filenames);
                var expenses = parser.Parse(filenames, false, "", true, dayValue, false, "");
                expenses.Reverse();
                expenses.ForEach(Expense => expensesCollection.Add(Expense));
                dayListBox.ItemsSource = expensesCollection;
                // The chart is computed only here, so deleting an item later changes the list but
                // not the bars.
                graphBars = computer.ComputeCategories(expenses, 275);
                BindGraphBars(graphBars);
            }                

        }

         //method that sets the titles of the page
        private void SetPageTitleText()
        {
            //starter sets the date
            DateTime date = new DateTime(int.Parse(dayValue.Substring(4, 4)), int.Parse(dayValue.Substring(2, 2)), int.Parse(dayValue.Substring(0, 2)));

            //page title under app title - this reports the date of the page
            string dayTitle = PageTitle.Text = date.ToString("dddd") + ", " + date.ToShortDateString().Remove(date.ToShortDateString().Length - 5);

            // The day value is read as ddMMyyyy: characters 0-1 are the day, 2-3 the month and 4-7
            // the year. The first title is the full weekday name plus the short date with its last
            // five characters cut off, which is normally the year and its separator. If that title
            // is longer than 13 characters, the abbreviated weekday name is used instead.
            if (dayTitle.Length > 13)
            {
                dayTitle = date.ToString("ddd") + ", " + date.ToShortDateString().Remove(date.ToShortDateString().Length - 5);
            }
            // Replaces the full-name title written by the chained assignment above, so the shorter
            // form shows whenever it was chosen.
            PageTitle.Text = dayTitle;


            PageTitleTrial.Text = dayTitle; //so that it adjusts in case of trial mode..
            
        }

        /// <summary>
        /// Same flow as on the category page: the item is removed from the list first, so it
        /// disappears even if storage access fails.
        /// </summary>
        private void ApplicationBar_Delete(object sender, EventArgs e)
        {
            if (dayListBox.SelectedItem != null)
            {
                Expense selectedItem = (Expense)dayListBox.SelectedItem;
                expensesCollection.Remove(selectedItem);

                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (store.FileExists(selectedItem.FileName))
                    {


                        try
                        {
                            store.DeleteFile(selectedItem.FileName);
                        }
                        catch
                        {
                            MessageBox.Show("File Access Error");
                        }
                        //we then overwrite it with a file with "0000" at the start of the filename
                        try
                        {
                            // The first four characters of the name become "0000". The stream
                            // returned by CreateFile is disposed so the empty file is closed
                            // straight away.
                            store.CreateFile("0000" + selectedItem.FileName.Substring(4, selectedItem.FileName.Length - 4)).Dispose();
                        }
                        catch
                        {
                            MessageBox.Show("File Access Error");
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show("You must select an item to delete it.", "Select an expense", MessageBoxButton.OK);
                
            }
        }

        /// <summary>
        /// Chooses one whole-number factor from the longest bar: below 71 every bar is multiplied
        /// by 4, from 71 to 93 by 3, from 94 to 138 by 2, and at 139 or more nothing changes. For a
        /// longest bar of 90 the factor is 3, which makes it 270.
        /// </summary>
        private void BindGraphBars(ItemGraphBars graphBars)
        {
            //we try to extend the graph
            if (graphBars.maxBar < 139)
            {
                if (graphBars.maxBar < 94)
                {
                    if (graphBars.maxBar < 71)
                    {
                        for (int i = 0; i < 8; i++)
                        {
                            // Slots with a zero total are not scaled and keep the length of 1 that
                            // ComputeCategories gives them. When the whole day totals zero, every
                            // bar stays at 1.
                            if (graphBars.total[i] != 0)
                            {
                                graphBars.length[i] = graphBars.length[i] * 4;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < 8; i++)
                        {
                            if (graphBars.total[i] != 0)
                            {
                                graphBars.length[i] = graphBars.length[i] * 3;
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < 8; i++)
                    {
                        if (graphBars.total[i] != 0)
                        {
                            graphBars.length[i] = graphBars.length[i] * 2;
                        }
                    }
                }
            }
            // Slot order matches ComputeCategories: slots 0-6 follow the tag set order and slot 7
            // is "Other".
            nameBlock1.Text = graphBars.title[0];
            totalBlock1.Text = graphBars.displayTotals[0];
            item1Rect.Width = graphBars.length[0];
            item1Rect.Fill = graphBars.fill[0];

            nameBlock2.Text = graphBars.title[1];
            totalBlock2.Text = graphBars.displayTotals[1];
            item2Rect.Width = graphBars.length[1];
            item2Rect.Fill = graphBars.fill[1];

            nameBlock3.Text = graphBars.title[2];
            totalBlock3.Text = graphBars.displayTotals[2];
            item3Rect.Width = graphBars.length[2];
            item3Rect.Fill = graphBars.fill[2];

            nameBlock4.Text = graphBars.title[3];
            totalBlock4.Text = graphBars.displayTotals[3];
            item4Rect.Width = graphBars.length[3];
            item4Rect.Fill = graphBars.fill[3];

            nameBlock5.Text = graphBars.title[4];
            totalBlock5.Text = graphBars.displayTotals[4];
            item5Rect.Width = graphBars.length[4];
            item5Rect.Fill = graphBars.fill[4];

            nameBlock6.Text = graphBars.title[5];
            totalBlock6.Text = graphBars.displayTotals[5];
            item6Rect.Width = graphBars.length[5];
            item6Rect.Fill = graphBars.fill[5];

            nameBlock7.Text = graphBars.title[6];
            totalBlock7.Text = graphBars.displayTotals[6];
            item7Rect.Width = graphBars.length[6];
            item7Rect.Fill = graphBars.fill[6];

            nameBlock8.Text = graphBars.title[7];
            totalBlock8.Text = graphBars.displayTotals[7];
            item8Rect.Width = graphBars.length[7];
            item8Rect.Fill = graphBars.fill[7];


        }

        private void DoneButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Expenser;component/LogPivotPage.xaml?page=0", UriKind.Relative));
        }

        /// <summary>
        /// Buttons[1] is the "graph" button in the XAML. It is disabled while the chart is shown,
        /// and Buttons[2] ("list") is enabled.
        /// </summary>
        private void GraphButton_Click(object sender, EventArgs e)
        {
            //Get some buttons
            GraphCanvas.Visibility = System.Windows.Visibility.Visible;
            // The buttons are taken by position, so these indices must stay in step with the
            // button order in the XAML, or the casts pick the wrong buttons.
            ApplicationBarIconButton graphViewButton = (ApplicationBarIconButton)ApplicationBar.Buttons[1];
            ApplicationBarIconButton listViewButton = (ApplicationBarIconButton)ApplicationBar.Buttons[2];
            graphViewButton.IsEnabled = false;
            listViewButton.IsEnabled = true;
        }

        private void ListButton_Click(object sender, EventArgs e)
        {
            //first make it invisible...
            GraphCanvas.Visibility = System.Windows.Visibility.Collapsed;
            // The reverse of GraphButton_Click: the chart is collapsed so the list shows, and only
            // the graph button is enabled.
            ApplicationBarIconButton graphViewButton = (ApplicationBarIconButton)ApplicationBar.Buttons[1];
            ApplicationBarIconButton listViewButton = (ApplicationBarIconButton)ApplicationBar.Buttons[2];
            graphViewButton.IsEnabled = true;
            listViewButton.IsEnabled = false;
        }


    }
}
