/*
 * Checks the main page: keypad entry, recording an expense as a named file in isolated storage,
 * the total in the title and on the tile, the reset, and how saved settings and the daily reset
 * behave across relaunches. The title ends in "total" normally and in "today" once the daily reset
 * option is on.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using PhoneStandIn;
using Xunit;

namespace Expenser.Tests
{
    public class MainPageTests
    {
        [Fact]
        public void Start_ShowsKeypadCategoriesAndZeroTotal()
        {
            Phone.Start();

            Assert.Equal("MainPage", Device.CurrentPage);
            Assert.Equal("EXPENSER", Phone.Text("ApplicationTitle"));
            Assert.Equal("0", Phone.Text("DisplayTextBlock"));
            Assert.Equal("$0.00 total", Phone.Text("PageTitle"));
            // Seven categories, with General first and selected on a fresh install.
            Assert.Contains("picker tagListPicker: bar(#FF1BA1E2, 24) | General [1 of 7]", Device.Screen());
        }

        [Fact]
        public void Keypad_FollowsTheDisplayRules()
        {
            Phone.Start();

            // The calls share one display. The first separator gives 0. and a second one is
            // ignored. Only two decimals are kept, so the 7 after 0.56 is dropped. Backspacing
            // past the last digit leaves 0, a digit replaces a lone 0, and at most seven digits
            // are taken.
            Assert.Equal("0.", Phone.Keys("."));
            Assert.Equal("0.5", Phone.Keys("..5"));
            Assert.Equal("0.56", Phone.Keys("67"));
            Assert.Equal("0", Phone.Keys("<<<<"));
            Assert.Equal("7", Phone.Keys("7"));
            Assert.Equal("1234567", Phone.Keys("<1234567899"));
        }

        [Fact]
        public void Record_NamesTheFileAndUpdatesTitleAndTile()
        {
            Phone.Start();

            Phone.Record("12.5", 2);

            string record = Assert.Single(Phone.Records());
            // After the date and time to the second, the amount is padded with dashes to seven
            // characters (12.50 becomes --12.50) and the category to fifteen.
            Assert.Matches(@"^\d{4}_\d\d_\d\d_\d\d_\d\d_\d\d_--12\.50_0_1_-----------Food_Red\.txt$", record);
            Assert.Equal(DateTime.Now.ToString("yyyy_MM_dd"), record.Substring(0, 10));
            Assert.Equal("$12.50 total", Phone.Text("PageTitle"));
            Assert.Equal("$12.50 total", Device.TileBack);
            Assert.Equal("0", Phone.Text("DisplayTextBlock"));
        }

        [Fact]
        public void Record_ZeroOrALoneSeparatorRecordsNothing()
        {
            Phone.Start();

            Device.Tap("RecordButton");
            // Backspace then the separator leaves 0., which records nothing, the same as 0.
            Phone.Keys("<.");
            Device.Tap("RecordButton");

            Assert.Empty(Phone.Records());
            Assert.Equal("$0.00 total", Phone.Text("PageTitle"));
        }

        [Fact]
        public void Reset_ZeroesTheTotal()
        {
            Phone.Start();
            Phone.Record("9", 0);

            Device.Tap("reset");

            Assert.Equal("$0.00 total", Phone.Text("PageTitle"));
            Assert.Equal("$0.00 total", Device.TileBack);
        }

        [Fact]
        public void Launch_OnALaterDayWithDailyReset_ZeroesTheTotal()
        {
            Phone.Start();
            // The app is closed first, so the next launch reads the settings written here.
            Device.Close();
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            settings["ResetTime"] = true;
            settings["DailySpending"] = 30.0;
            // A last reset one day back makes this launch a later day, so the stored $30 of daily
            // spending is zeroed.
            settings["LastReset"] = DateTime.Now.AddDays(-1);
            settings.Save();

            Device.Launch(typeof(App).Assembly);

            Assert.Equal("$0.00 today", Phone.Text("PageTitle"));
        }

        [Fact]
        public void Launch_OnTheSameDayWithDailyReset_KeepsTheTotal()
        {
            Phone.Start();
            Device.Tap("settings");
            Device.Tap("customTimeCheckBox");
            Device.Tap("save");
            Phone.Record("4", 0);

            Phone.Relaunch();

            Assert.Equal("$4.00 today", Phone.Text("PageTitle"));
        }

        [Fact]
        public void Settings_AndCategories_ComeBackAfterCloseAndDeactivate()
        {
            Phone.Start();
            Device.Tap("settings");
            Device.Tap("overrideCurrencyCheckBox");
            Device.Tap("poundRadioButton");
            Device.Tap("customTimeCheckBox");
            Device.Tap("segmentGraphCheckBox");
            Device.Pick("tagEditPicker", 4);
            Device.Tap("defaultButton");
            Device.Tap("save");

            Phone.Relaunch();
            Device.Deactivate();
            Device.Activate();

            Assert.Equal("£0.00 today", Phone.Text("PageTitle"));
            // Making index 4 the default moved Entertainment to first place, and this survives a
            // relaunch and a deactivate and activate.
            Assert.Contains("picker tagListPicker: bar(#FFFF0097, 24) | Entertainment [1 of 7]", Device.Screen());
            Device.Tap("settings");
            string screen = Device.Screen();
            Assert.Contains("[x] override currency", screen);
            Assert.Contains("(o) £", screen);
            Assert.Contains("[x] reset tile each day", screen);
            // The segments box starts ticked, so the single tap above left it cleared.
            Assert.Contains("[ ] show graph segments", screen);
        }

        [Fact]
        public void Back_FromTheMainPageReachedAgain_ClosesTheApp()
        {
            Phone.Start();
            Device.Tap("settings");
            Device.Tap("save");

            // Saving settings brings the app back to main; back from there closes the app instead
            // of returning to settings.
            Device.Back();

            Assert.False(Device.Running);
        }
    }
}
