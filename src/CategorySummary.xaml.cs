/*
 * Lists the stored expenses that the parser returns for the tag passed in the page's query string,
 * and lets the user delete one. On each load the title is set from the tag, then the collection is
 * cleared and rebuilt from the isolated-storage file names. A delete first removes the item from
 * the bound collection. It then deletes the item's file and creates an empty file named with
 * "0000" in place of the first four characters. The app bar is shown while the page is loaded and
 * hidden when the user navigates away.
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

namespace Expenser
{
    public partial class CategorySummary : PhoneApplicationPage
    {   
        /// <summary>
        /// The list box is bound to this collection, and later reloads and deletes only change its
        /// contents; the ObservableCollection reports those changes to the list.
        /// </summary>
        FilenameParser parser = new FilenameParser();
        private ObservableCollection<Expense> expensesCollection = new ObservableCollection<Expense>();
        private string tagValue;

        public CategorySummary()
        {
            InitializeComponent();
        }

       
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            ApplicationBar.IsVisible = true;

            // Indexing QueryString throws when there is no tag parameter, so this page must be
            // reached with a ?tag= query.
            tagValue = NavigationContext.QueryString["tag"];
            SetPageTitleText();
            // Clearing first stops items from being added twice when Loaded fires again, for
            // example when the user returns to the page.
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
                //Sort raw filenames ASC by day, in ascending order
                Array.Sort(filenames);
                // The raw names are sorted before parsing, and the parsed list is then reversed,
                // so the list shows entries in the reverse of the sorted filename order.
                var expenses = parser.Parse(filenames, true, tagValue, false, "", false, "");

                expenses.Reverse();
                
                expenses.ForEach(Expense => expensesCollection.Add(Expense));
                tagListBox.ItemsSource = expensesCollection;
            }                

        }

         //method that sets the titles of the page
        private void SetPageTitleText()
        {
            PageTitle.Text = tagValue;
            PageTitleTrial.Text = tagValue;
        }

        private void ApplicationBar_Delete(object sender, EventArgs e)
        {
            if (tagListBox.SelectedItem != null)
            {
                Expense selectedItem = (Expense)tagListBox.SelectedItem;
                // The item leaves the list even if the storage calls below fail.
                expensesCollection.Remove(selectedItem);

                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // If the file no longer exists, nothing is written to storage and the item is
                    // only removed from the list.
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
                            // The new name keeps everything from the fifth character on, so
                            // "ABCDxyz" becomes "0000xyz". The file is created empty and its
                            // stream is disposed at once, so it is not left open.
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

        private void DoneButton_Click(object sender, EventArgs e)
        {
          // Navigates forward to the log pivot page with page=0 instead of going back in history.
          NavigationService.Navigate(new Uri("/Expenser;component/LogPivotPage.xaml?page=0", UriKind.Relative));
        }
    }
}
