/*
 * Edits one expense category's name and color, working on a tag set kept in
 * PhoneApplicationService state so the edit survives the trip back to the settings page. The index
 * of the category being edited is read from the "SettingsTLPSelection" state entry. The set itself
 * comes from "CustomTagSet", or is built from defaults when that entry is absent. Loading fills
 * the form from the chosen tag, and accepting writes the form back into the set and stores it
 * under "CustomTagSet". The reset button can restore defaults, which a later cancel then commits
 * to state.
 */
#region Using declarations

using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

#endregion

namespace Expenser
{
    public partial class EditTag : PhoneApplicationPage
    {
        PhoneApplicationService phoneAppService = PhoneApplicationService.Current;
        /// <summary>
        /// Holds the palette of color tags bound to the color picker; BindList fills it, and its
        /// BrushName values are what the edited tag is matched against when the page loads.
        /// </summary>
        TagSet colorTagSet = new TagSet();
        LicenseInformation license = new LicenseInformation();
        /// <summary>
        /// Set once the user confirms a reset; the cancel handler checks it to decide whether to
        /// store the default set before leaving.
        /// </summary>
        bool resetCategories = new bool();

        public EditTag()
        {
            InitializeComponent();
        }

        #region Events

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.ApplicationBar.IsVisible = true;
            // The picker must have its items before the loop below sets SelectedIndex.
            BindList();
            object storeState;
            object tagObject;
            TagSet selectedTagSet = new TagSet();

            // Without a stored selection index the form is left blank.
            if (phoneAppService.State.ContainsKey("SettingsTLPSelection") && phoneAppService.State.TryGetValue("SettingsTLPSelection", out storeState))
            {
                int tagSelected = (int)storeState;

                if (phoneAppService.State.ContainsKey("CustomTagSet"))
                {
                    if (phoneAppService.State.TryGetValue("CustomTagSet", out tagObject))
                    {
                        selectedTagSet = (TagSet)tagObject;
                        this.tagNameTextBox.Text = selectedTagSet.CurrentTags[tagSelected].Name;
                    }
                }
                else
                {
                    // No custom set in state yet, so the name shown comes from the default set.
                    selectedTagSet.SetTagsToDefault();
                    this.tagNameTextBox.Text = selectedTagSet.CurrentTags[tagSelected].Name;
                }

                // Finds the palette entry whose BrushName matches the edited tag and uses its
                // BrushId as the picker index; if none matches, the picker keeps its current
                // selection.
                foreach (Tag t in colorTagSet.CurrentTags)
                {
                    if (t.BrushName == selectedTagSet.CurrentTags[tagSelected].BrushName)
                    {
                        this.tagColorPicker.SelectedIndex = t.BrushId;
                    }
                }
            }
        }

        private void ApplicationBarIconButton_Click_accept(object sender, EventArgs e)
        {
            object tagObject;
            object storeState;
            TagSet selectedTagSet = new TagSet();

            // Starts from the same set Loaded showed, custom if present and defaults otherwise, so
            // the categories not being edited are kept when the whole set is stored.
            if (phoneAppService.State.ContainsKey("CustomTagSet"))
            {
                if (phoneAppService.State.TryGetValue("CustomTagSet", out tagObject))
                {
                    selectedTagSet = (TagSet)tagObject;
                }
            }
            else
            {
                selectedTagSet.SetTagsToDefault();
            }

            if (phoneAppService.State.ContainsKey("SettingsTLPSelection") && phoneAppService.State.TryGetValue("SettingsTLPSelection", out storeState))
            {
                int tagSelected = (int)storeState;
                // The picked palette entry supplies the brush, brush name and id, copied field by
                // field into the edited tag.
                Tag storeTag = (Tag)tagColorPicker.SelectedItem;
                selectedTagSet.CurrentTags[tagSelected].Name = tagNameTextBox.Text;
                selectedTagSet.CurrentTags[tagSelected].Brush = storeTag.Brush;
                selectedTagSet.CurrentTags[tagSelected].BrushName = storeTag.BrushName;
                selectedTagSet.CurrentTags[tagSelected].BrushId = storeTag.BrushId;

                // Save the new settings to state
                phoneAppService.State["CustomTagSet"] = selectedTagSet; 
            }
            // Return to the settings page
            NavigationService.Navigate(new Uri("/Expenser;component/Settings.xaml", UriKind.Relative));
        }

        private void ApplicationBarIconButton_Click_cancel(object sender, EventArgs e)
        {
            // After a reset, cancel stores the default set, without the form's edits, so the
            // settings page receives a set that exists in state.
            if (resetCategories == false)
            {
                NavigationService.Navigate(new Uri("/Expenser;component/Settings.xaml", UriKind.Relative));
            }
            else
            {
                TagSet defaultTagSet = new TagSet();
                defaultTagSet.SetTagsToDefault();
                phoneAppService.State["CustomTagSet"] = defaultTagSet;
                NavigationService.Navigate(new Uri("/Expenser;component/Settings.xaml", UriKind.Relative));
            }
        }

        private void resetTagsButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("This will restore all category names and colors to their default values. Are you sure you want to do this?", "Warning!", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                // Only a stored custom set triggers the reset of state and form; the flag below is
                // set on any confirmed OK.
                if (phoneAppService.State.ContainsKey("CustomTagSet"))
                {
                    phoneAppService.State.Remove("CustomTagSet");

                    TagSet newTagSet = new TagSet();
                    newTagSet.SetTagsToDefault();

                    // The defaults go under "CurrentTagSet", a key this page never reads; Loaded
                    // and accept read "CustomTagSet", which is now removed and so resolves to
                    // defaults.
                    phoneAppService.State["CurrentTagSet"] = newTagSet;

                    // The form switches to the first category, and the stored selection moves to 0
                    // so an accept edits that category.
                    tagNameTextBox.Text = newTagSet.CurrentTags[0].Name;
                    tagColorPicker.SelectedIndex = 0;
                    if (phoneAppService.State.ContainsKey("SettingsTLPSelection"))
                    {
                        phoneAppService.State["SettingsTLPSelection"] = 0;
                    }
                }
                resetCategories = true;
            }
        }

        #endregion

        private void BindList()
        {
            // Fills colorTagSet with the palette entries, then shows them in the picker.
            this.colorTagSet.SetColorTags();

            tagColorPicker.ItemsSource = this.colorTagSet.CurrentTags;

        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Hides the bar on leaving; Loaded shows it again on return.
            this.ApplicationBar.IsVisible = false;
        }
    }
}
