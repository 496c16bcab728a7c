/*
 * Shows one month's expenses as a selectable list and as an eight-bar category graph. The month
 * comes from the "month" query value in MMYYYY form. Loading sets the title from it, reads every
 * file name in isolated storage, has FilenameParser keep that month's expenses, and fills both
 * views from the same list. ComputeCategories turns the list into bar data for a 275-pixel width,
 * which BindGraphBars may stretch before copying it into eight fixed name, total and rectangle
 * controls. Deleting an item removes it from the list and replaces its file with an empty one
 * whose name starts with "0000". App bar buttons switch between the graph and the list.
 */
#region Using declarations

using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

#endregion

namespace Expenser
{
    public partial class MonthSummary : PhoneApplicationPage
    {
        FilenameParser parser = new FilenameParser();
        string monthValue;
        /// <summary>
        /// Bound to the list box, so removals in the delete handler show without rebinding.
        /// </summary>
        ObservableCollection<Expense> expensesCollection = new ObservableCollection<Expense>();
        ItemGraphBars graphBars = new ItemGraphBars();
        GraphValuesComputer computer = new GraphValuesComputer();

        public MonthSummary()
        {
            InitializeComponent();
        }


        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.ApplicationBar.IsVisible = true;
            // monthValue is formatted "012013"
            monthValue = NavigationContext.QueryString["month"];
            SetPageTitleText();
            // Cleared first because Loaded can run again when the page is returned to, and
            // BindList only appends.
            expensesCollection.Clear();
            BindList();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            this.ApplicationBar.IsVisible = false;
        }

        private void BindList()
        {
            using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // sort all the subject files by name
                var logFiles = isolatedStorageFile.GetFileNames();
                Array.Sort(logFiles);

                List<Expense> expenseList = parser.Parse(logFiles, false, "", false, "", true, monthValue);
                // File names were sorted ascending, so reversing the parsed list shows expenses in
                // descending name order.
                expenseList.Reverse();

                expenseList.ForEach(delegate(Expense Expense) { expensesCollection.Add(Expense); });
                monthListBox.ItemsSource = expensesCollection;
                // 275 is the width the bar lengths are computed against.
                graphBars = computer.ComputeCategories(expenseList, 275);
                BindGraphBars(graphBars);
            }
        }

        private void SetPageTitleText()
        {
            // Get the time and date information of the currently showing summary
            DateTime showingDate = new DateTime(Int32.Parse(monthValue.Substring(2,4)), Int32.Parse(monthValue.Substring(0,2)), 1);
            CultureInfo ci = CultureInfo.CurrentCulture;
            // Example: "012013" takes the year from characters 2 to 5 and the month from 0 to 1,
            // giving 1 January 2013 and "January 2013", 12 characters, which is kept; "092013"
            // gives "September 2013", 14 characters, replaced below by the abbreviated month name,
            // such as "Sep. 2013".
            var monthStringSource = showingDate.ToString("MMMM") + " " + showingDate.Year.ToString();
            if (monthStringSource.Length > 12)
            {
                var abrvStrings = ci.DateTimeFormat.AbbreviatedMonthNames;
                monthStringSource = abrvStrings[showingDate.Month - 1] + ". " + showingDate.Year.ToString();
            }
            
            // Write it to the page title
            PageTitle.Text = monthStringSource;
            // Both title blocks get the same text, so whichever the page shows carries the month.
            PageTitleTrial.Text = monthStringSource;
        }

        /// <summary>
        /// Short graphs are stretched by a whole factor chosen from the longest bar: under 71 times
        /// 4, 71 to 93 times 3, 94 to 138 times 2, 139 or more unchanged. Example: maxBar 50 turns
        /// a 50 bar into 200 and a 20 bar into 80, keeping their ratio. Only bars with a nonzero
        /// total are multiplied. The eight slots are then copied one to one into fixed controls, so
        /// every array needs at least eight entries.
        /// </summary>
        private void BindGraphBars(ItemGraphBars graphBars)
        {
            // First, scale the item bars if the size is too small
            if (graphBars.maxBar < 139)
            {
                if (graphBars.maxBar < 94)
                {
                    if (graphBars.maxBar < 71)
                    {
                        for (int i = 0; i < 8; i++)
                        {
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
            // Insert values into UI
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

        private void ApplicationBar_Delete(object sender, EventArgs e)
        {
            // Without a selection only the prompt is shown.
            if (monthListBox.SelectedItem != null)
            {
                Expense t = (Expense)monthListBox.SelectedItem;
                expensesCollection.Remove(t);

                using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // If the file is already gone, only the list entry is removed.
                    if (isolatedStorageFile.FileExists(t.FileName))
                    {
                        try
                        {
                            // Delete old log file
                            isolatedStorageFile.DeleteFile(t.FileName);
                        }
                        catch
                        {
                            MessageBox.Show("File Access Error");
                        }
                        // The replacement name keeps everything after the first four characters,
                        // so "ab12rest" becomes "0000rest", and the stream is disposed at once,
                        // leaving an empty file. Each step has its own try, so a failed delete
                        // still attempts the create.
                        try
                        {
                            // create new file for state byte array
                            isolatedStorageFile.CreateFile("0000" + t.FileName.Substring(4, t.FileName.Length - 4)).Dispose();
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

        private void DoneButton_Click(object sender, EventArgs e)
        {
            // Returns to the log pivot page with page=0 in its query.
            NavigationService.Navigate(new Uri("/Expenser;component/LogPivotPage.xaml?page=0", UriKind.Relative)); 
        }

        private void GraphButton_Click(object sender, EventArgs e)
        {
            GraphCanvas.Visibility = System.Windows.Visibility.Visible;

            // Buttons are taken by position in the app bar, index 1 for graph and 2 for list;
            // reordering them in the markup changes which buttons these are.
            ApplicationBarIconButton graphViewButton = (ApplicationBarIconButton)ApplicationBar.Buttons[1];
            ApplicationBarIconButton listViewButton = (ApplicationBarIconButton)ApplicationBar.Buttons[2];
            // Only the button for the view not on screen stays enabled.
            graphViewButton.IsEnabled = false;
            listViewButton.IsEnabled = true;
        }

        private void ListButton_Click(object sender, EventArgs e)
        {
            // Reverses GraphButton_Click: hides the graph canvas and swaps which button is
            // enabled.
            GraphCanvas.Visibility = System.Windows.Visibility.Collapsed;

            ApplicationBarIconButton graphViewButton = (ApplicationBarIconButton)ApplicationBar.Buttons[1];
            ApplicationBarIconButton listViewButton = (ApplicationBarIconButton)ApplicationBar.Buttons[2];
            graphViewButton.IsEnabled = true;
            listViewButton.IsEnabled = false;
        }
    }

    /// <summary>
    /// Data holder for a segment summary: display date and amount, creation date, per-category
    /// totals, a total spending figure, and arrays of segment lengths, margins and fills.
    /// </summary>
    public class SegmentBreakdown
    {
        public string DisplayDate { get; set; }
        public double[] CategoryTotals { get; set; }
        public double TotalSpending { get; set; }

        public string DisplayAmount { get; set; }
        public DateTime CreationDate { get; set; }

        public int[] SegmentLength { get; set; }
        public String[] SegmentMargin { get; set; }
        public System.Windows.Media.SolidColorBrush[] SegmentFill { get; set; }
    }
}
