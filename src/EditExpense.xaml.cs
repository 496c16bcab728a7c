/*
 * Edits the note text and the date and time of one stored expense record, whose file name encodes
 * its date, amount, currency and category. On each load, BindList takes the file name and tag set
 * from the application state. populateExpenseData then parses that name into an Expense for the
 * header and sets dateCreated, and the file's text fills the box. The pickers record new values in
 * fields. Accepting deletes the old file, rebuilds the name when the date or time changed, and
 * writes the text under that name before returning to the log.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;
using System.IO;
using System.Text;
using System.Globalization;
using Microsoft.Phone.Controls;

namespace Expenser
{
    public partial class EditExpense : PhoneApplicationPage
    {
        Microsoft.Phone.Shell.PhoneApplicationService phoneAppService = Microsoft.Phone.Shell.PhoneApplicationService.Current;
        TagSet currentTagSet = new TagSet();
        string file = "";
        /// <summary>
        /// Stays null until a picker takes focus, and from then on Loaded puts this text back in
        /// the box.
        /// </summary>
        string note = null;
        Expense expenseToEdit = new Expense();
        /// <summary>
        /// Parsed from the file name by populateExpenseData; on accept it supplies whichever part
        /// the user did not change.
        /// </summary>
        DateTime dateCreated;
        DateTime saveDate;
        /// <summary>
        /// Set only by the picker handlers, and read only when the matching changed flag is true.
        /// </summary>
        DateTime newDate;
        DateTime newTime;
        /// <summary>
        /// Lets the pickers be filled from the record on the first Loaded only, so later Loaded
        /// runs do not overwrite a picked value.
        /// </summary>
        bool loaded = false;
        bool dateChanged = false;
        bool timeChanged = false;
        CultureInfo cultureInfo = System.Globalization.CultureInfo.CurrentCulture;

        public EditExpense()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        { 
            this.ApplicationBar.IsVisible = true; 
            
            BindList();

            if (!loaded)
            {
                // If these assignments raise ValueChanged, newDate and newTime simply hold the
                // entry's own values, so saving without edits keeps the same date and time.
                expenseDatePicker.Value = expenseToEdit.EntryDateTime;
                expenseTimePicker.Value = expenseToEdit.EntryDateTime;
                loaded = true;
            }

            using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    using (StreamReader reader = new StreamReader(
                        new IsolatedStorageFileStream(file, FileMode.Open, FileAccess.Read, myIsolatedStorage)))
                    {
                        ContentTextBox.Text = reader.ReadToEnd();
                    }
                }
                catch
                {
                    // Any failure to open or read the record shows this message and returns the
                    // user to the log page.
                    MessageBox.Show("The expense record could not be opened.", "File Access Error", MessageBoxButton.OK);
                    NavigationService.Navigate(new Uri("/Expenser;component/LogPivotPage.xaml", UriKind.Relative));
                }
            }
            // A note is kept when the user opened a picker, so the text in the box then, even an
            // empty one, wins over the file contents.
            if (note != null)
            {
                ContentTextBox.Text = note;
            }
        }

        private void ApplicationBarIconButton_Click_cancel(object sender, EventArgs e)
        {
           
            NavigationService.Navigate(new Uri("/Expenser;component/LogPivotPage.xaml", UriKind.Relative));
        }

        private void ApplicationBarIconButton_Click_accept(object sender, EventArgs e)
        {
            IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();
            // The old record is removed first because a changed date or time gives a new name;
            // with no change, the same name is recreated by FileMode.Create.
            if (isolatedStorage.FileExists(file))
            {
                isolatedStorage.DeleteFile(file);
            }
            if (timeChanged || dateChanged)
            {
                // When exactly one flag is set, only that part comes from its picker and the rest
                // from dateCreated, so a new time on an unchanged day keeps the original day. When
                // both are set, both parts come from the pickers.
                if (timeChanged ^ dateChanged)
                {
                    if (timeChanged)
                    {
                        saveDate = new DateTime(dateCreated.Year, dateCreated.Month, dateCreated.Day, newTime.Hour, newTime.Minute, newTime.Second);
                    }
                    else
                    {
                        saveDate = new DateTime(newDate.Year, newDate.Month, newDate.Day, dateCreated.Hour, dateCreated.Minute, dateCreated.Second);
                    }
                }
                else
                {
                    saveDate = new DateTime(newDate.Year, newDate.Month, newDate.Day, newTime.Hour, newTime.Minute, newTime.Second);
                }

                StringBuilder saveFilename = new StringBuilder();
                // Rebuilds the prefix as year_MM_dd_HH_mm_ss_, with two-digit fields, so a
                // four-digit year puts the last underscore at index 19 and the kept tail starts at
                // 20, where populateExpenseData reads it.
                saveFilename.Append(saveDate.Year);
                saveFilename.Append("_");
                saveFilename.Append(String.Format("{0:00}", saveDate.Month));
                saveFilename.Append("_");
                saveFilename.Append(String.Format("{0:00}", saveDate.Day));
                saveFilename.Append("_");
                saveFilename.Append(String.Format("{0:00}", saveDate.Hour));
                saveFilename.Append("_");
                saveFilename.Append(String.Format("{0:00}", saveDate.Minute));
                saveFilename.Append("_");
                saveFilename.Append(String.Format("{0:00}", saveDate.Second));
                saveFilename.Append("_");
                // Keeps the amount, currency and category fields from index 20 on unchanged.
                saveFilename.Append(file.Substring(20, file.Length - 20));
                file = saveFilename.ToString();
            }

            using (IsolatedStorageFileStream stream = isolatedStorage.OpenFile(file, FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(ContentTextBox.Text);
                }
            }
            isolatedStorage.Dispose();

            NavigationService.Navigate(new Uri("/Expenser;component/LogPivotPage.xaml", UriKind.Relative));
        }

        private void clearButton_Click(object sender, RoutedEventArgs e)
        {
            ContentTextBox.Text = "";
        }

        void BindList()
        {
            object temp;
            // Each value is copied only when present, so a missing key leaves the previous tag set
            // or file name in place.
            if (phoneAppService.State.ContainsKey("CustomTagSet"))
            {
                if (phoneAppService.State.TryGetValue("CustomTagSet", out temp))
                {
                    currentTagSet = (TagSet)temp;
                }
            }
            object tempObj;
            if (phoneAppService.State.ContainsKey("ExpenseEditFilename"))
            {
                if (phoneAppService.State.TryGetValue("ExpenseEditFilename", out tempObj))
                {
                    file = (string)tempObj;
                }
            }

            expenseToEdit = populateExpenseData(file);

            tagNameTextBlock.Text = expenseToEdit.Name;
            amountTextBlock.Text = expenseToEdit.DisplayAmount;
            dateTextBlock.Text = expenseToEdit.DisplayDate;
            accentRectangle.Fill = expenseToEdit.Brush;
        }

        Expense populateExpenseData(string fileName)
        {
            Expense expense = new Expense();
            expense.FileName = fileName;
            // Stays 1 while the amount field is 8 characters and becomes 0 when it is 7, shifting
            // the currency and category reads one place left.
            int demarcationOffset = 1;
            
            //Read date values from fileName, build DisplayDate
            string year = fileName.Substring(0, 4);
            // The date and time come from fixed offsets: the year at 0–3, then two-digit month,
            // day, hour, minute and second at 5, 8, 11, 14 and 17.
            string month = fileName.Substring(5, 2);
            string day = fileName.Substring(8, 2);
            string hour = fileName.Substring(11, 2);
            string minute = fileName.Substring(14, 2);
            string second = fileName.Substring(17, 2);
            string displayDate = "";
            dateCreated = new DateTime(int.Parse(year), int.Parse(month), int.Parse(day), int.Parse(hour), int.Parse(minute), int.Parse(second));
            expense.EntryDateTime = dateCreated;
            // Cultures whose month-day pattern starts with the day get "weekday, dd/MM"; others
            // get "weekday, MM/dd". The short time is added after " @ ".
            if (cultureInfo.DateTimeFormat.MonthDayPattern.StartsWith("d"))
            {
                displayDate = dateCreated.ToString("dddd") + ", " + day + "/" + month;
            }
            else
            {
                displayDate = dateCreated.ToString("dddd") + ", " + month + "/" + day;
            }
            expense.DisplayDate = displayDate + " @ " + dateCreated.ToShortTimeString();

            //Read value and currency values from fileName, build DisplayAmounts
            char[] charsToTrim = { '-' };
            string value = fileName.Substring(20, 8);

            //accomodates for values of 7 digits or less
            char char7 = value.ElementAt(7);
            // Index 27 decides the amount width. With "---12.50" at 20–27, the last character is
            // '0', so all 8 stay and the currency is read at 29. With "--12.50_", it is '_', so
            // the value becomes "--12.50" and the currency is read at 28. Trimming then gives
            // "12.50" in both cases.
            if (char7.ToString() != "0")
            {
                demarcationOffset = 0;
                value = value.Substring(0, 7);
            }

            value = value.TrimStart(charsToTrim);
            string currency = fileName.Substring(28 + demarcationOffset, 1);
            // Digit 0 uses the current culture's currency symbol and 1–4 use fixed symbols; any
            // other character leaves the amount without a symbol.
            switch (currency)
            {
                case "0":
                    value = cultureInfo.NumberFormat.CurrencySymbol + value;
                    break;
                case "1":
                    value = "$" + value;
                    break;
                case "2":
                    value = "€" + value;
                    break;
                case "3":
                    value = "£" + value;
                    break;
                case "4":
                    value = "¥" + value;
                    break;
            }
            expense.DisplayAmount = value;

            //Read category name from fileName, return Tag with name match, fill expense and return
            string tagName = fileName.Substring(32 + demarcationOffset, 15);
            tagName = tagName.TrimStart(charsToTrim);

            expense.Name = tagName;
            // Gray stays when no current tag has this name; if several tags match, the last one's
            // brush wins.
            expense.Brush = new SolidColorBrush(Colors.Gray);
            foreach (Tag tag in currentTagSet.CurrentTags)
            {
                if (tag.Name == tagName)
                {
                    expense.Brush = tag.Brush;
                }
            }

            return expense;
        }

        private void expenseDatePicker_ValueChanged(object sender, DateTimeValueChangedEventArgs e)
        {
            // On save, only the date part of newDate and the time part of newTime are used.
            newDate = expenseDatePicker.Value.Value;
            dateChanged = true;
        }

        private void expenseTimePicker_ValueChanged(object sender, DateTimeValueChangedEventArgs e)
        {
            newTime = expenseTimePicker.Value.Value;
            timeChanged = true;
        }

        private void expenseDatePicker_GotFocus(object sender, RoutedEventArgs e)
        {
            // Captures the text before the picker opens, so that Loaded restores it instead of the
            // file contents.
            note = ContentTextBox.Text;
        }

        private void expenseTimePicker_GotFocus(object sender, RoutedEventArgs e)
        {
            note = ContentTextBox.Text;
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Paired with Loaded, which shows the app bar again.
            this.ApplicationBar.IsVisible = false;
        }


    }
}
