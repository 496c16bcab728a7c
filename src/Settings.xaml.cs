/*
 * Backs the settings page: it reads saved choices from the application's shared
 * PhoneApplicationService.State dictionary into controls, tracks edits in fields through checkbox
 * and radio-button handlers, and writes them back only when the accept button is pressed. The
 * category list is the exception: reordering and editing leave through their own paths, so those
 * changes do not wait for accept. The time-reset option also registers or removes a background
 * periodic task as soon as it is toggled. Loading order matters because setting a control's
 * IsChecked in BindList raises the same Checked handlers a user tap would.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using System.Collections.Generic;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Tasks;

namespace Expenser
{
    public partial class Settings : PhoneApplicationPage
    {
        /// <summary>
        /// Shared state dictionary; keys written here are read back by BindList on the next visit.
        /// </summary>
        PhoneApplicationService phoneAppService = PhoneApplicationService.Current;
        /// <summary>
        /// Working copies of the category set; BindList replaces both with the stored
        /// "CustomTagSet" when one exists.
        /// </summary>
        TagSet currentTagSet = new TagSet();
        TagSet tempTags = new TagSet();

        /// <summary>
        /// Pending setting values; they reach State only through SaveSettings, so leaving by cancel
        /// discards edits to them.
        /// </summary>
        bool resetTime;
        bool displaySegments;
        bool overrideCurrency;
        string currencyType = "";
        bool agentEnabled = true;
        LicenseInformation license = new LicenseInformation();

        public Settings()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            ApplicationBar.IsVisible = true;
            BindList();
        }

        ///  If you leave page, hide app bar
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            ApplicationBar.IsVisible = false;
        }

        /// <summary>
        /// Saves and returns; resetting the picker selection to 0 means the next visit starts at
        /// the first category.
        /// </summary>
        private void ApplicationBarIconButton_Click_accept(object sender, System.EventArgs e)
        {
            SaveSettings();
            phoneAppService.State["SettingsTLPSelection"] = 0;
            NavigationService.Navigate(new Uri("/Expenser;component/MainPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Leaves without SaveSettings, but agent changes and category reordering already applied
        /// are not undone.
        /// </summary>
        private void ApplicationBarIconButton_Click_cancel(object sender, System.EventArgs e)
        {
            phoneAppService.State["SettingsTLPSelection"] = 0;
            NavigationService.Navigate(new Uri("/Expenser;component/MainPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Trial builds stop here before recording the selection or navigating.
        /// </summary>
        private void selectTagToEdit_Click(object sender, RoutedEventArgs e)
        {
            LicenseInformation license = new LicenseInformation();
            if (license.IsTrial())
            {
                MessageBox.Show("Custom categories are only available in the full version of Expenser. This is the only feature limitation of the trial version. Thanks for trying Expenser!", "Unavailable in trial", MessageBoxButton.OK);
                return;
            }
            // Stored so that when the edit page returns here, BindList can restore the same picker
            // item.
            phoneAppService.State["SettingsTLPSelection"] = tagEditPicker.SelectedIndex;
            NavigationService.Navigate(new Uri("/Expenser;component/EditTag.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Moves the picked category to the front, keeping the others in their previous order.
        /// </summary>
        private void defaultButton_Click(object sender, RoutedEventArgs e)
        {
            Tag selectedTag = (Tag)tagEditPicker.SelectedItem;
            TagSet reorderedTagSet = new TagSet();
            reorderedTagSet.CurrentTags[0] = selectedTag;
            int j = 1;
            // Reads the first seven tags and skips the one whose Index matches, so the other six
            // fill slots 1 to 6; with Index values 0 to 6 and 3 picked, the new order is 3, 0, 1,
            // 2, 4, 5, 6.
            for (int i = 0; i < 7; i++)
            {
                Tag temp = tempTags.CurrentTags[i];
                if (temp.Index != selectedTag.Index)
                {
                    reorderedTagSet.CurrentTags[j] = temp;
                    j++;
                }
            }
            tagEditPicker.ItemsSource = reorderedTagSet.CurrentTags;
            tempTags = reorderedTagSet;
            currentTagSet = tempTags;

            // Written straight to State, so this reorder stays in effect even if the user then
            // cancels.
            phoneAppService.State["CustomTagSet"] = currentTagSet;
        }


        private void BindList() //load the 'context' of this page, that is, its control values (check settings, text for default and custom text fields, etc)
        {

            object cTSet;
            // Without a stored set the picker keeps whatever ItemsSource the page already has, and
            // the fields keep their fresh TagSet values.
            if (phoneAppService.State.ContainsKey("CustomTagSet") && phoneAppService.State.TryGetValue("CustomTagSet", out cTSet))
            {
                currentTagSet = (TagSet)cTSet;
                tempTags = currentTagSet;
                tagEditPicker.ItemsSource = currentTagSet.CurrentTags;
            }
            object sIndex;
            // Must run after ItemsSource is set above, so the index refers to the restored list.
            if (phoneAppService.State.ContainsKey("SettingsTLPSelection") && phoneAppService.State.TryGetValue("SettingsTLPSelection", out sIndex))
            {
                tagEditPicker.SelectedIndex = (int)sIndex;
            }


            object oCurrency;
            if (phoneAppService.State.ContainsKey("OverrideCurrency") && phoneAppService.State.TryGetValue("OverrideCurrency", out oCurrency))
            {
                overrideCurrency = (bool)oCurrency;
                if (overrideCurrency)
                {
                    // Setting this raises the override Checked handler, which enables the radio
                    // buttons and checks dollar before the stored marker is applied below.
                    overrideCurrencyCheckBox.IsChecked = true;
                }
            }
            object zMarker;
            // Runs only when override is on; otherwise the radio buttons stay as the page created
            // them and the stored marker is ignored.
            if (phoneAppService.State.ContainsKey("CurrencyMarker") && overrideCurrency && phoneAppService.State.TryGetValue("CurrencyMarker", out zMarker))
            {
                string marker = (string)zMarker;
                dollarRadioButton.IsEnabled = true;
                euroRadioButton.IsEnabled = true;
                poundRadioButton.IsEnabled = true;
                yenRadioButton.IsEnabled = true;
                // Checking a radio button raises its Checked handler, which copies the symbol into
                // currencyType so a later save keeps it.
                if (marker == "$") { dollarRadioButton.IsChecked = true; }
                if (marker == "€") { euroRadioButton.IsChecked = true; }
                if (marker == "£") { poundRadioButton.IsChecked = true; }
                if (marker == "¥") { yenRadioButton.IsChecked = true; }
            }

            object zTime;
            // A missing key is seeded with false so later reads of State find a value.
            if (phoneAppService.State.ContainsKey("ResetTime"))
            {
                if (phoneAppService.State.TryGetValue("ResetTime", out zTime))
                {
                    resetTime = (bool)zTime;
                    if (resetTime)
                    {
                        // Also fires customTimeCheckBox_Checked, which re-registers the background
                        // task on each load while the option is on.
                        customTimeCheckBox.IsChecked = true;
                        customTimeCheckBoxTrial.IsChecked = true;
                    }
                }
            }
            else
            {
                // Missing on first use, so the default is recorded at once rather than waiting for
                // SaveSettings.
                phoneAppService.State["ResetTime"] = false;
                resetTime = false;
            }

            object zDisplay;
            if (phoneAppService.State.ContainsKey("DisplaySegments"))
            {
                if (phoneAppService.State.TryGetValue("DisplaySegments", out zDisplay))
                {
                    displaySegments = (bool)zDisplay;
                    if (displaySegments)
                    {
                        segmentGraphCheckBox.IsChecked = true;
                        segmentGraphCheckBoxTrial.IsChecked = true;
                    }
                }
            }
            else
            {
                phoneAppService.State["DisplaySegments"] = false;
                displaySegments = false;
            }

        }

        /// <summary>
        /// Registers the tile-updating background task, first removing any existing one under the
        /// same name so Add does not clash with it.
        /// </summary>
        private void StartPeriodicAgent()
        {
            agentEnabled = true;
            // The name of our agent
            string periodicTaskName = "ExpenserTaskAgent";
            // If the agent already exists and it's a periodic agent, then it will be removed.
            PeriodicTask task = ScheduledActionService.Find(periodicTaskName) as PeriodicTask;
            if (task != null)
            {
                ScheduledActionService.Remove(periodicTaskName);
            }

            // Create the scheduled agent.
            task = new PeriodicTask(periodicTaskName);
            // The description is required and shown in the applications list on the device if the user chooses to disable the agent.
            task.Description = "This background task updates Expenser's live tile.";
            //Add the task and it will be started based on the schedule given. Note that invalid operations are possible and 
            //can result in InvalidOperationExceptions. See the ScheduledActionService for more information.
            try
            {
                // Add can throw InvalidOperationException, for example when the user has disabled
                // background tasks for the app.
                ScheduledActionService.Add(task);
            }
            catch (System.InvalidOperationException exception)
            {
                // Both branches clear agentEnabled, so any InvalidOperationException from Add
                // leaves the agent marked off without showing an error.
                if (exception.Message.Contains("BNS Error: The action is disabled"))
                {
                    agentEnabled = false;
                }
                else
                {
                    agentEnabled = false;
                }
            }
        }

        /// <summary>
        /// Removing when nothing is registered is skipped, so calling this twice is harmless.
        /// </summary>
        private void EndPeriodicAgent()
        {
            // The name of our agent
            string periodicTaskName = "ExpenserTaskAgent";
            // If the agent already exists and it's a periodic agent, then it will be removed.
            PeriodicTask task = ScheduledActionService.Find(periodicTaskName) as PeriodicTask;
            if (task != null)
            {
                ScheduledActionService.Remove(periodicTaskName);
            }
        }

        /// <summary>
        /// Takes effect immediately; unlike the other options, the agent is not deferred until
        /// accept.
        /// </summary>
        private void customTimeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            resetTime = true;
            StartPeriodicAgent();
        }

        private void customTimeCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            resetTime = false;
            EndPeriodicAgent();
        }

        private void segmentGraphCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            displaySegments = true;
        }

        private void segmentGraphCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            displaySegments = false;
        }

        /// <summary>
        /// Enabling override always selects dollar, overwriting currencyType with "$" until another
        /// button is chosen.
        /// </summary>
        private void overrideCurrencyCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            overrideCurrency = true;
            dollarRadioButton.IsEnabled = true;
            euroRadioButton.IsEnabled = true;
            poundRadioButton.IsEnabled = true;
            yenRadioButton.IsEnabled = true;
            dollarRadioButton.IsChecked = true;
        }

        /// <summary>
        /// Disables the buttons but leaves currencyType as it was, so SaveSettings still stores the
        /// last symbol.
        /// </summary>
        private void overrideCurrencyCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            overrideCurrency = false;
            dollarRadioButton.IsEnabled = false;
            euroRadioButton.IsEnabled = false;
            poundRadioButton.IsEnabled = false;
            yenRadioButton.IsEnabled = false;
        }

        /// <summary>
        /// Each symbol handler overwrites currencyType; the last radio button checked decides what
        /// SaveSettings stores.
        /// </summary>
        private void dollarRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            currencyType = "$";
        }

        private void poundRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            currencyType = "£";
        }

        private void euroRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            currencyType = "€";
        }

        private void yenRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            currencyType = "¥";
        }

        private void SaveSettings()
        {
            // All four values are written together whether changed or not; currencyType is stored
            // even when override is off.
            phoneAppService.State["CurrencyMarker"] = currencyType;
            phoneAppService.State["ResetTime"] = resetTime;
            phoneAppService.State["DisplaySegments"] = displaySegments;
            phoneAppService.State["OverrideCurrency"] = overrideCurrency;
        }

        /// <summary>
        /// Opens the store detail page for this app so a trial user can buy the full version.
        /// </summary>
        private void purchaseButton_Click(object sender, RoutedEventArgs e)
        {
            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
            marketplaceDetailTask.Show();
        }
    }
}
