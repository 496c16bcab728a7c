/*
 * Covers the settings page: the currency override, graph segments, the daily reset with its
 * scheduled background agent, category order and editing under the trial and full licences, and
 * the agent writing the tile. Most changes apply only on save, but ticking the daily reset and
 * make default take effect at once.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Scheduler;
using PhoneStandIn;
using Xunit;

namespace Expenser.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void Settings_CurrencySegmentsAndDailyReset_SaveKeepsAndCancelDrops()
        {
            Phone.Start();
            Phone.Record("20", 2);
            Device.Tap("settings");
            Device.Tap("overrideCurrencyCheckBox");
            Device.Tap("euroRadioButton");
            Device.Tap("segmentGraphCheckBox");
            Device.Tap("customTimeCheckBox");
            // Ticking the daily reset schedules the agent before save is tapped.
            Assert.NotNull(ScheduledActionService.Find("ExpenserTaskAgent"));
            Device.Tap("save");

            Assert.Equal("€20.00 today", Phone.Text("PageTitle"));
            Device.Tap("log");
            Device.Pick("MainPivot", 1);
            // With segments off, the daily row has no bars, only the date and the total in euros.
            Assert.Equal(new[] { DateTime.Now.ToString("dddd") + ", " + DateTime.Now.Month + "/" + DateTime.Now.Day + " | €20" }, Phone.Items("dailyTotalListBox"));

            Device.Tap("back");
            Device.Tap("settings");
            Device.Tap("customTimeCheckBox");
            // Unticking removes the agent at once, and the cancel below brings it back along with
            // the unchanged currency.
            Assert.Null(ScheduledActionService.Find("ExpenserTaskAgent"));
            Device.Tap("overrideCurrencyCheckBox");
            Device.Tap("cancel");
            Assert.Equal("€20.00 today", Phone.Text("PageTitle"));
            Assert.NotNull(ScheduledActionService.Find("ExpenserTaskAgent"));

            Device.Tap("settings");
            Device.Tap("customTimeCheckBox");
            Device.Tap("save");
            // Saving with the daily reset off switches the title back to total and leaves no
            // agent.
            Assert.Equal("€20.00 total", Phone.Text("PageTitle"));
            Assert.Null(ScheduledActionService.Find("ExpenserTaskAgent"));
        }

        [Fact]
        public void Categories_MakeDefaultMovesThePickedFirst_EditIsBlockedInTheTrial()
        {
            Phone.Start();
            Device.Tap("settings");
            Device.Pick("tagEditPicker", 3);
            Assert.Contains("picker tagEditPicker (categories): bar(#FF339933, 24) | Transportation [4 of 7]", Device.Screen());
            Device.Tap("defaultButton");
            // Make default moves the picked category to first and shifts those before it down one,
            // so Food goes from third to fourth, as checked below.
            Assert.Contains("picker tagEditPicker (categories): bar(#FF339933, 24) | Transportation [1 of 7]", Device.Screen());

            Device.Tap("selectTagToEdit");
            Assert.Contains("! message box: Unavailable in trial: Custom categories are only available in the full version of Expenser.", Device.Screen());
            Assert.Equal("Settings", Device.CurrentPage);

            // Cancel keeps the new default order, which the main picker then shows.
            Device.Tap("cancel");
            Assert.Contains("picker tagListPicker: bar(#FF339933, 24) | Transportation [1 of 7]", Device.Screen());
            Device.Pick("tagListPicker", 3);
            Assert.Contains("| Food [4 of 7]", Device.Screen());
        }

        [Fact]
        public void EditCategory_WithTheFullLicence_RenamesRecoloursAndResetsAfterOk()
        {
            Phone.Start();
            LicenseInformation.FullLicenseForTest = true;
            Device.Tap("settings");
            Device.Pick("tagEditPicker", 2);
            Device.Tap("selectTagToEdit");
            // The editor opens on the picked category, Food, with Red as the third of nine
            // colours.
            Assert.Equal("Food", ((System.Windows.Controls.TextBox)Device.Element("tagNameTextBox")).Text);
            Assert.Contains("picker tagColorPicker: bar(#FFE51400, 24) | Red [3 of 9]", Device.Screen());

            Device.Type("tagNameTextBox", "Groceries");
            Device.Pick("tagColorPicker", 7);
            // The first save leaves the category editor, and the second saves the settings page.
            Device.Tap("save");
            Device.Tap("save");
            Phone.Record("3", 2);
            Assert.Contains("picker tagListPicker: bar(#FF00ABA9, 24) | Groceries [3 of 7]", Device.Screen());
            // The new record's file carries the new name padded to fifteen characters and the Teal
            // brush.
            Assert.EndsWith("_0_1_------Groceries_Teal.txt", Phone.Records().Single());

            Device.Tap("settings");
            Device.Tap("selectTagToEdit");
            // Declining the reset confirmation keeps the renamed category.
            Device.Answer(false);
            Device.Tap("resetTagsButton");
            Device.Tap("cancel");
            Device.Tap("save");
            Assert.Contains("picker tagListPicker: bar(#FF00ABA9, 24) | Groceries [3 of 7]", Device.Screen());

            Device.Tap("settings");
            Device.Tap("selectTagToEdit");
            // This time the reset goes through, so index 2 is Food in red again.
            Device.Tap("resetTagsButton");
            Device.Tap("cancel");
            Device.Tap("save");
            Device.Pick("tagListPicker", 2);
            Assert.Contains("picker tagListPicker: bar(#FFE51400, 24) | Food [3 of 7]", Device.Screen());
        }

        [Fact]
        public void Agent_PutsTodaysSpendingOnTheTile_OrZeroOnceTheDayHasChanged()
        {
            Phone.Start();
            Device.Tap("settings");
            Device.Tap("overrideCurrencyCheckBox");
            Device.Tap("yenRadioButton");
            Device.Tap("customTimeCheckBox");
            Device.Tap("save");
            Phone.Record("7.25", 0);
            Device.Deactivate();

            Device.RunAgent();
            Assert.Equal("¥7.25 today", Device.TileBack);
            Assert.Contains("background agent ExpenserTaskAgent completed", Device.TakeReports());

            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            DateTime yesterday = DateTime.Now.AddDays(-1);
            // LastClosed holds the year, month and day joined without padding. Setting it to
            // yesterday makes the agent treat the day as changed and put zero on the tile.
            settings["LastClosed"] = yesterday.Year.ToString() + yesterday.Month + yesterday.Day;
            settings.Save();
            Device.RunAgent();
            Assert.Equal("¥0.00 today", Device.TileBack);
        }
    }
}
