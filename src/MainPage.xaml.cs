/*
 * Runs the main entry screen of a spending tracker. A keypad builds an amount in a
 * SpendingDisplay, and recording it writes an empty isolated-storage file whose name holds the
 * timestamp, amount, currency code, decimal separator, tag name and brush name. Session and daily
 * totals live in fields mirrored into PhoneApplicationService.State. OnNavigatedTo reads those
 * totals back, along with the reset preference, currency override and picker selection. It then
 * adds or removes the periodic background agent to match the preference, refreshes the page title
 * and the back of the live tile, and finally calls CheckForReset so a stale day is zeroed through
 * ResetDailyTotal.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;

using System.IO.IsolatedStorage;

namespace Expenser
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Holds the keypad's current entry; its DisplayString is what RecordButton_Click converts
        /// into the recorded amount.
        /// </summary>
        SpendingDisplay MainDisplay = new SpendingDisplay();
        TagSet currentTagSet = new TagSet();
        PhoneApplicationService phoneAppService = PhoneApplicationService.Current;
        LicenseInformation license = new LicenseInformation();

        CultureInfo cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
        /// <summary>
        /// Writable copy of the culture; only its CurrencySymbol is replaced with currencyMarker
        /// when overrideCurrency is set, so amounts can show a chosen symbol without changing the
        /// current culture.
        /// </summary>
        CultureInfo cultureClone = (CultureInfo)System.Globalization.CultureInfo.CurrentCulture.Clone();
        
        StandardTileData NewTileData = new StandardTileData();
        /// <summary>
        /// The first active tile is taken when the page is created; every later update goes to this
        /// tile through NewTileData.
        /// </summary>
        ShellTile TileToFind = ShellTile.ActiveTiles.First();
        
        /// <summary>
        /// Starts as the culture's currency symbol and may be replaced from State in OnNavigatedTo;
        /// it only affects formatting and the filename code when overrideCurrency is true.
        /// </summary>
        string currencyMarker = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;

        DateTime lastReset;

        /// <summary>
        /// True when totals are per day: it selects the " today" title suffix, keeps the background
        /// agent scheduled and lets CheckForReset zero totals on a new date.
        /// </summary>
        bool resetTime;
        bool overrideCurrency;

        /// <summary>
        /// Running totals that grow with each recorded expense; ResetDailyTotal zeroes both, and
        /// dailySpending is the figure shown in the title and on the tile.
        /// </summary>
        double dailySpending, sessionSpending;

        /// <summary>
        /// Back title for the live tile; OnNavigatedTo may overwrite it with a short status of the
        /// agent scheduling step before copying it into NewTileData.
        /// </summary>
        string tileBackTitle = "Expenser";
        // Constructor
        public MainPage()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Restores the tag list and the picker selection from State once the page's controls
            // are loaded.
            BindList();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // OnNavigatedFrom hides the bar, so it is shown again on every arrival.
            ApplicationBar.IsVisible = true;
            
            //  Sets up decimal point
            DecimalButton.Content = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;
            // Both the decimal key and SpendingDisplay use the culture's currency separator, the
            // same separator RecordButton_Click checks for.
            MainDisplay.DecimalMarker = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;

            //  Check for application state variables
            object markerValue;
            // Each State value is read only when its key exists; a missing key leaves the field's
            // default, e.g. sessionSpending stays 0 on a first launch.
            if (phoneAppService.State.ContainsKey("CurrencyMarker") && phoneAppService.State.TryGetValue("CurrencyMarker", out markerValue))
            {
                currencyMarker = (string)markerValue;
            }

            object stateValue;
            if (phoneAppService.State.ContainsKey("MainDisplayString") && phoneAppService.State.TryGetValue("MainDisplayString", out stateValue))
            {
                MainDisplay.DisplayString = (string)stateValue;
                double test = Double.Parse(MainDisplay.DisplayString);
                DisplayTextBlock.Text = MainDisplay.DisplayString;
            }

            object sessionValue;
            if (phoneAppService.State.ContainsKey("SessionSpending") && phoneAppService.State.TryGetValue("SessionSpending", out sessionValue))
            {
                sessionSpending = (double)sessionValue;
            }

            object overrideFlag;
            if (phoneAppService.State.ContainsKey("OverrideCurrency") && phoneAppService.State.TryGetValue("OverrideCurrency", out overrideFlag))
            {
                overrideCurrency = (bool)overrideFlag;
            }

            //  Check for reset time preference
            if (phoneAppService.State.ContainsKey("ResetTime"))
            {
                object reset;
                if (phoneAppService.State.TryGetValue("ResetTime", out reset))
                {
                    resetTime = (bool)reset;
                }

                if (resetTime == true)
                {
                    const string taskName = "ExpenserTaskAgent";

                    PeriodicTask periodicTask;

                    // Find returns null when no action with this name is scheduled, so the agent
                    // is only added when it is not already present.
                    periodicTask = ScheduledActionService.Find(taskName) as PeriodicTask;

                    if (periodicTask == null)
                    {
                        periodicTask = new PeriodicTask(taskName);

                        periodicTask.Description = "This background task updates Expenser's live tile.";

                        try
                        {
                            // Add can throw InvalidOperationException; the message text is matched
                            // to tell a user-disabled background action apart from other failures,
                            // and either outcome is only reported through the tile back title.
                            ScheduledActionService.Add(periodicTask);

                            tileBackTitle = "Added on load";
                        }
                        catch (InvalidOperationException ex)
                        {
                            if (ex.Message.Contains("BNS Error: The action is disabled"))
                            {
                                tileBackTitle = "Disabled by user";
                            }
                            else
                            {
                                tileBackTitle = "Other error";
                            }
                        }

                    }
                }
                else //  If resetTime == false: existing agent must be removed
                {
                    const string taskName2 = "ExpenserTaskAgent";

                    PeriodicTask periodicTask2;

                    periodicTask2 = ScheduledActionService.Find(taskName2) as PeriodicTask;

                    // Remove is called by name, and only when Find has located an existing agent.
                    if (periodicTask2 != null)
                    {
                        ScheduledActionService.Remove(taskName2);
                        tileBackTitle = "Task removed";
                    }
                }
            }

            //  Sets up display text if daily spending state variable found
            if (phoneAppService.State.ContainsKey("DailySpending") && phoneAppService.State.TryGetValue("DailySpending", out stateValue))
            {
                // Reuses stateValue; the title and the tile text are set only when a daily total
                // is in State, so on a first launch the title is left as it was.
                dailySpending = (double)stateValue;

                NumberFormatInfo finalCultureInfo = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
                // With the override on, the cloned format gets the chosen symbol; e.g.
                // currencyMarker "€" under a US culture formats 12.5 as "€12.50".
                if (overrideCurrency == true)
                {
                    cultureClone.NumberFormat.CurrencySymbol = currencyMarker;
                    finalCultureInfo = cultureClone.NumberFormat;
                }

                NewTileData.BackTitle = tileBackTitle;
                NewTileData.BackBackgroundImage = new Uri("/Pictures/tileBG.png", UriKind.Relative);
                
                // Without a daily reset the total keeps accumulating, hence the " total" suffix
                // instead of " today".
                if (resetTime == false)
                {
                    PageTitle.Text = dailySpending.ToString("C", finalCultureInfo) + " total";
                    NewTileData.BackContent = PageTitle.Text;
                }
                else
                {
                    PageTitle.Text = dailySpending.ToString("C", finalCultureInfo) + " today";
                    NewTileData.BackContent = PageTitle.Text;
                }
                
            }

            //  Updates tile
            if (TileToFind != null)
            {
                // TileToFind was fixed at construction; the update sends whatever NewTileData
                // holds at this point.
                TileToFind.Update(NewTileData);
            }

            // Runs last, so a total restored above is zeroed when the saved reset date falls on an
            // earlier day.
            CheckForReset();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            ApplicationBar.IsVisible = false;
        }

        private void NumberButton_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves every keypad button: the button's Content is the key value passed
            // to UpdateDisplay, and only the button named BackspaceButton is handled differently.
            var senderButton = (Button)sender;
            string clickedButton = senderButton.Content.ToString();

            if (senderButton.Name != "BackspaceButton")
            {
                DisplayTextBlock.Text = MainDisplay.UpdateDisplay(clickedButton);
            }
            else
            {
                // Backspace only shortens entries of two or more characters; a single character
                // collapses back to "0", e.g. "5" becomes "0" and never an empty string.
                if ((MainDisplay.DisplayString != "0") & (MainDisplay.DisplayString.Length > 1))
                {
                    DisplayTextBlock.Text = MainDisplay.Backspace();
                }
                else
                {
                    MainDisplay.DisplayString = "0";
                    DisplayTextBlock.Text = MainDisplay.DisplayString;
                }
            }
        }

        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            //  Checks display for validity
            if ((MainDisplay.DisplayString.IndexOf(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator) != MainDisplay.DisplayString.LastIndexOf(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator)) || (MainDisplay.DisplayString == System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator))
            {
                // An entry whose first and last separator positions differ (more than one
                // separator, e.g. "1.2.3") or that is only the separator is ignored without any
                // feedback.
                return;
            }

            //  Create a new Expense
            Expense newExpense = new Expense();

            //  Sets the amount
            newExpense.Amount = Convert.ToDouble(MainDisplay.DisplayString);

            if (newExpense.Amount < 0.01)
            {
                return;
            }

            //  Set the DateTime
            newExpense.EntryDateTime = System.DateTime.Now;

            //  Assigns chosen tag to new entry
            // Assumes the picker has a selected Tag.
            Tag selectedTag = (Tag)tagListPicker.SelectedItem;
            // The tag's Name and BrushName are what go into the filename below.
            newExpense.Name = selectedTag.Name;
            newExpense.Brush = selectedTag.Brush;
            newExpense.BrushName = selectedTag.BrushName;

            //  Create StringBuilder for filename, pad with zeroes as necessary
            StringBuilder filename = new StringBuilder();
            
            // Builds year_MM_dd_HH_mm_ss_ with two-digit padding, e.g. month 3 becomes "03", so
            // every field has a fixed width.
            filename.Append(DateTime.Now.Year);
            filename.Append("_");

            filename.Append(string.Format("{0:00}", DateTime.Now.Month));
            filename.Append("_");

            filename.Append(string.Format("{0:00}", DateTime.Now.Day));
            filename.Append("_");

            filename.Append(string.Format("{0:00}", DateTime.Now.Hour));
            filename.Append("_");

            filename.Append(string.Format("{0:00}", DateTime.Now.Minute));
            filename.Append("_");

            filename.Append(string.Format("{0:00}", DateTime.Now.Second));
            filename.Append("_");

            //  Double up to two zeroes if necessary
            string expenseString = newExpense.Amount.ToString();

            // A value with exactly one decimal digit gets a trailing "0", e.g. 4.5 becomes "4.50";
            // a whole 4 stays "4" and 4.25 stays "4.25".
            if ((newExpense.Amount == Math.Round(newExpense.Amount, 1)) & (newExpense.Amount != Math.Round(newExpense.Amount)))
            {
                expenseString = newExpense.Amount.ToString() + "0";
            }

            // Left-pads with "-" to at least 7 characters, e.g. "4.50" becomes "---4.50"; longer
            // amounts are kept whole.
            while (expenseString.Length < 7)
            {
                expenseString = "-" + expenseString;
            }

            filename.Append(expenseString);
            filename.Append("_");

            //  Store current CurrencySymbol in filename as code
            string currencySymbol = "0";

            // Code "0" stands for the culture's own symbol; with the override on, the four listed
            // symbols map to "1" to "4", and any other marker keeps "0".
            if (overrideCurrency == false)
            {
                currencySymbol = "0";
            }
            else
            {
                switch (currencyMarker)
                {
                    case "$":
                        currencySymbol = "1";
                        break;
                    case "€":
                        currencySymbol = "2";
                        break;
                    case "£":
                        currencySymbol = "3";
                        break;
                    case "¥":
                        currencySymbol = "4";
                        break;
                }
            }
            filename.Append(currencySymbol);
            filename.Append("_");

            //  Store DecimalSeparator as code in filename
            if (cultureInfo.NumberFormat.CurrencyDecimalSeparator == ".")
            {
                // Writes "1" for a "." separator and "2" for any other, using the culture captured
                // when the page was created.
                filename.Append("1");
            }
            else
            {
                filename.Append("2");
            }
            filename.Append("_");

            //  Add padded Name to use as display in Log
            string paddedName = newExpense.Name;

            // Left-pads the tag name with "-" to 15 characters, e.g. "Food" gets 11 dashes in
            // front; longer names are kept whole.
            while (paddedName.Length < 15)
            {
                paddedName = "-" + paddedName;
            }

            filename.Append(paddedName);

            filename.Append("_");
            filename.Append(newExpense.BrushName);
            filename.Append(".txt");

            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The file is created empty and disposed at once; all of the expense's data is
                // carried in its name.
                isf.CreateFile(filename.ToString()).Dispose();
            }

            //  Add to sessionSpending and dailySpending state variables
            sessionSpending += newExpense.Amount;
            dailySpending += newExpense.Amount;

            //  Update tile
            NumberFormatInfo finalCultureInfo = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
            // Same formatting as in OnNavigatedTo, so the title and tile show the new total right
            // after recording.
            if (overrideCurrency == true)
            {
                cultureClone.NumberFormat.CurrencySymbol = currencyMarker;
                finalCultureInfo = cultureClone.NumberFormat;
            }

            if (resetTime == false)
            {
                PageTitle.Text = dailySpending.ToString("C", finalCultureInfo) + " total";
                NewTileData.BackContent = PageTitle.Text;
            }
            else
            {
                PageTitle.Text = dailySpending.ToString("C", finalCultureInfo) + " today";
                NewTileData.BackContent = PageTitle.Text;
            }
            
            //  Updates tile
            if (TileToFind != null)
            {
                TileToFind.Update(NewTileData);
            }

            //  Clear MainDisplay and DisplayTextBlock text box
            MainDisplay.DisplayString = "0";
            DisplayTextBlock.Text = MainDisplay.DisplayString;

            //  Update phoneAppService.State["MainDisplayString"]
            phoneAppService.State["MainDisplayString"] = MainDisplay.DisplayString;

            //  Update phoneAppService.State["DailySpending"]
            phoneAppService.State["DailySpending"] = dailySpending;

            //  Update phoneAppService.State["SessionSpending"]
            phoneAppService.State["SessionSpending"] = sessionSpending;
        }

        private void CheckForReset()
        {
            object lastResetValue;
            // Only acts in daily mode and when a LastReset is saved; with no saved date nothing is
            // zeroed here until a manual reset stores one.
            if (resetTime == true && phoneAppService.State.ContainsKey("LastReset") && phoneAppService.State.TryGetValue("LastReset", out lastResetValue))
            {
                lastReset = (DateTime)lastResetValue;
                // Compares calendar dates only, e.g. a reset at 23:59 followed by a visit at 00:01
                // the next day triggers another reset.
                if (lastReset.Date != DateTime.Now.Date)
                {
                    ResetDailyTotal();
                }
            }
        }

        /// <summary>
        /// Called by CheckForReset on a date change and by the reset app bar button; it zeroes both
        /// totals, refreshes the title and tile, and saves LastReset so a later CheckForReset on
        /// the same date does nothing.
        /// </summary>
        private void ResetDailyTotal()
        {
            //  Resets session and daily totals
            sessionSpending = 0;
            dailySpending = 0;

            //  Update total
            NumberFormatInfo finalCultureInfo = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
            if (overrideCurrency == true)
            {
                cultureClone.NumberFormat.CurrencySymbol = currencyMarker;
                finalCultureInfo = cultureClone.NumberFormat;
            }

            if (resetTime == false)
            {
                PageTitle.Text = dailySpending.ToString("C", finalCultureInfo) + " total";
                NewTileData.BackContent = PageTitle.Text;
            }
            else
            {
                PageTitle.Text = dailySpending.ToString("C", finalCultureInfo) + " today";
                NewTileData.BackContent = PageTitle.Text;
            }
            

            //  Updates tile
            if (TileToFind != null)
            {
                TileToFind.Update(NewTileData);
            }

            //  Update lastReset
            lastReset = DateTime.Now;
            // This stored timestamp is what CheckForReset compares against to detect a new day.
            phoneAppService.State["LastReset"] = lastReset;

            //  Update dailySpending
            phoneAppService.State["DailySpending"] = dailySpending;

            //  Update sessionSpending
            phoneAppService.State["SessionSpending"] = sessionSpending;
        }

        /// <summary>
        /// The picker gets a new ItemsSource only when a custom tag set is in State; otherwise its
        /// ItemsSource is left as it was.
        /// </summary>
        private void BindList()
        {
            object tagSetValue;
            if (phoneAppService.State.ContainsKey("CustomTagSet") && phoneAppService.State.TryGetValue("CustomTagSet", out tagSetValue))
            {
                //  Custom tag set
                currentTagSet = (Expenser.TagSet)tagSetValue;
                tagListPicker.ItemsSource = currentTagSet.CurrentTags;
            }

            //  Add current tag selection
            object selectionValue;
            if (phoneAppService.State.ContainsKey("MainTLPSelection") && phoneAppService.State.TryGetValue("MainTLPSelection", out selectionValue))
            {
                // Restores the index that the app bar handlers save before navigating away.
                tagListPicker.SelectedIndex = (int)selectionValue;
            }
        }

        private void ApplicationBarIconButton_Click_log(object sender, EventArgs e)
        {
            // Saving the picker index before each navigation lets BindList restore the same tag on
            // return.
            phoneAppService.State["MainTLPSelection"] = tagListPicker.SelectedIndex;
            NavigationService.Navigate(new Uri("/Expenser;component/LogPivotPage.xaml", UriKind.Relative));
        }

        private void ApplicationBarIconButton_Click_settings(object sender, EventArgs e)
        {
            phoneAppService.State["MainTLPSelection"] = tagListPicker.SelectedIndex;
            NavigationService.Navigate(new Uri("/Expenser;component/Settings.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Resets at once, with no confirmation, whatever the resetTime setting.
        /// </summary>
        private void ApplicationBarIconButton_Click_reset(object sender, EventArgs e)
        {
            ResetDailyTotal();
        }

        private void ApplicationBarMenuItem_Click_help(object sender, EventArgs e)
        {
            phoneAppService.State["MainTLPSelection"] = tagListPicker.SelectedIndex;
            NavigationService.Navigate(new Uri("/Expenser;component/Help.xaml", UriKind.Relative));
        }

        private void ApplicationBarMenuItem_Click_about(object sender, EventArgs e)
        {
            phoneAppService.State["MainTLPSelection"] = tagListPicker.SelectedIndex;
            // Adds from=main to the query string of the about page URI.
            string Parameters = string.Format("/Expenser;component/AboutPage.xaml?from={0}", "main");
            NavigationService.Navigate(new Uri(Parameters, UriKind.Relative));
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Defers to the base back-key handling, so Back behaves as it does by default.
            base.OnBackKeyPress(e);
        }
    }
}
