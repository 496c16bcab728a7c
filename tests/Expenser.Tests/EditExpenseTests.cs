using System;
using System.Linq;
using PhoneStandIn;
using Xunit;

namespace Expenser.Tests
{
    public class EditExpenseTests
    {
        private static readonly DateTime Noon = DateTime.Now.Date.AddHours(12);

        private static void OpenEdit(DateTime when)
        {
            Phone.Start();
            Phone.AddRecord(when, "12.50", "Food", "Red");
            Device.Tap("log");
            Device.Pick("recentListBox", 0);
            Device.Tap("inspect");
        }

        [Fact]
        public void Edit_ShowsTheRecord_SavesTheNote_RenamesOnANewDateOrTime_ClearsAndCancels()
        {
            OpenEdit(Noon);

            Assert.Equal("Food", Phone.Text("tagNameTextBlock"));
            Assert.Equal("$12.50", Phone.Text("amountTextBlock"));
            Assert.Equal(Noon.ToString("dddd") + ", " + Noon.ToString("MM/dd") + " @ " + Noon.ToShortTimeString(), Phone.Text("dateTextBlock"));
            Assert.Contains("bar(#FFE51400, 24) | Food", Device.Screen());

            Device.Type("ContentTextBox", "lunch");
            Device.Tap("save");
            Device.Pick("recentListBox", 0);
            Device.Tap("inspect");
            Assert.Contains("text box ContentTextBox: \"lunch\"", Device.Screen());

            // Moving the record to 3 February 2020 at 18:45 renames it rather than copying it:
            // exactly one record remains, and its name now begins 2020_02_03_18_45_00.
            Device.Set("expenseDatePicker", "2020-02-03");
            Device.Set("expenseTimePicker", "18:45");
            Device.Tap("save");
            Assert.Equal(new[] { "2020_02_03_18_45_00_--12.50_0_1_-----------Food_Red.txt" }, Phone.Records());
            Assert.StartsWith("bar(#FFE51400, 12) | Food | $12.50 | Monday, 2/3 @ " + new DateTime(2020, 2, 3, 18, 45, 0).ToShortTimeString(), Phone.Items("recentListBox")[0]);

            Device.Pick("recentListBox", 0);
            Device.Tap("inspect");
            // Clear and a new time followed by cancel must change nothing, so the name keeps 18:45
            // and the reopened record still holds lunch; only clear followed by save empties the
            // note.
            Device.Tap("clearButton");
            Device.Set("expenseTimePicker", "07:00");
            Device.Tap("cancel");
            Assert.Equal(new[] { "2020_02_03_18_45_00_--12.50_0_1_-----------Food_Red.txt" }, Phone.Records());
            Device.Pick("recentListBox", 0);
            Device.Tap("inspect");
            Assert.Contains("text box ContentTextBox: \"lunch\"", Device.Screen());
            Device.Tap("clearButton");
            Device.Tap("save");
            Device.Pick("recentListBox", 0);
            Device.Tap("inspect");
            Assert.Contains("text box ContentTextBox: \"\"", Device.Screen());
        }

        [Fact]
        public void Note_TypedBeforePickingADate_SurvivesThePicker()
        {
            OpenEdit(Noon);

            Device.Type("ContentTextBox", "taxi home");
            // The day before Noon is picked right after the note is typed; the note must still be
            // in the text box and, after save, must show in that record's entry on the second
            // pivot page.
            Device.Set("expenseDatePicker", Noon.AddDays(-1).ToString("yyyy-MM-dd"));

            Assert.Contains("text box ContentTextBox: \"taxi home\"", Device.Screen());
            Device.Tap("save");
            Device.Pick("MainPivot", 1);
            Device.Pick("dailyTotalListBox", 0);
            Device.Tap("inspect");
            Assert.Equal(new[] { "bar(#FFE51400, 12) | $12.50 | Food | taxi home" }, Phone.Items("dayListBox"));
        }
    }
}
