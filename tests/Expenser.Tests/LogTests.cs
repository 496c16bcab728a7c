/*
 * Covers the log pivot and its summary pages. Records are seeded straight into isolated storage as
 * named files or entered on the keypad, then the log is opened and each list is read back as
 * screen lines. Pivot index 0 is recent, 1 daily, 2 monthly and 3 categories, and the recent,
 * daily and monthly lists put the newest first. Inspect opens a day, month or category summary,
 * where delete, the graph and list toggles and done are checked, along with how many record files
 * remain.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using PhoneStandIn;
using Xunit;

namespace Expenser.Tests
{
    public class LogTests
    {
        /// <summary>
        /// Noon of today, so shifting by a few minutes stays on the same calendar day.
        /// </summary>
        private static readonly DateTime Today = DateTime.Now.Date.AddHours(12);

        [Fact]
        public void Recent_ListsTheNewestTwentyNewestFirst()
        {
            Phone.Start();
            // Record i is stored i minutes before noon, so $1 is the newest, and $21 and $22 fall
            // past the twenty shown.
            for (int i = 1; i <= 22; i++) Phone.AddRecord(Today.AddMinutes(-i), i.ToString(), "Food", "Red");

            Device.Tap("log");

            string[] items = Phone.Items("recentListBox");
            Assert.Equal(20, items.Length);
            Assert.StartsWith("bar(#FFE51400, 12) | Food | $1 | ", items[0]);
            // The twentieth newest is $20, which confirms both the cut-off and the newest-first
            // order.
            Assert.StartsWith("bar(#FFE51400, 12) | Food | $20 | ", items[19]);
        }

        [Fact]
        public void Daily_ShowsOneRowPerDayWithTotalAndSegments()
        {
            Phone.Start();
            Phone.AddRecord(Today, "30", "Food", "Red");
            Phone.AddRecord(Today.AddMinutes(1), "70", "General", "Blue");
            Phone.AddRecord(Today.AddDays(-3), "12.5", "Work", "Mango");
            Phone.AddRecord(Today.AddDays(-5), "30000", "General", "Blue");

            Device.Tap("log");
            Device.Pick("MainPivot", 1);

            string[] days = Phone.Items("dailyTotalListBox");
            Assert.Equal(3, days.Length);
            // Today's two records add to $100. The Blue and Red segments come out at 91 and 39,
            // the 70:30 ratio of their amounts, and a zero-width grey segment follows.
            Assert.Equal(Today.ToString("dddd") + ", " + Today.Month + "/" + Today.Day + " | $100 | bar(#FF1BA1E2, 91) | bar(#FFE51400, 39) | bar(#FF808080, 0)", days[0]);
            Assert.StartsWith(Today.AddDays(-3).ToString("dddd") + ", ", days[1]);
            // A fractional amount shows two decimals, while whole totals such as $100 and $30000
            // show none.
            Assert.Contains(" | $12.50 | bar(#FFF09609, 25) | ", days[1]);
            Assert.Contains(" | $30000 | bar(#FF1BA1E2, 360) | ", days[2]);
        }

        [Fact]
        public void Monthly_ShowsOneRowPerMonthWithTotalAndSegments()
        {
            Phone.Start();
            DateTime lastMonth = Today.AddMonths(-1);
            Phone.AddRecord(Today, "100", "Food", "Red");
            Phone.AddRecord(lastMonth, "20", "Work", "Mango");
            Phone.AddRecord(lastMonth.AddMinutes(1), "20", "Work", "Mango");

            Device.Tap("log");
            Device.Pick("MainPivot", 2);

            // Last month's two $20 Work records merge into one $40 row below the current month's
            // row.
            Assert.Equal(new[]
            {
                Today.ToString("MMMM yyyy") + " | $100 | bar(#FFE51400, 40) | bar(#FF808080, 0)",
                lastMonth.ToString("MMMM yyyy") + " | $40 | bar(#FFF09609, 22) | bar(#FF808080, 0)"
            }, Phone.Items("monthlyTotalListBox"));
        }

        [Fact]
        public void Categories_ShowTodayYesterdayThisMonthAndLastMonth()
        {
            Phone.Start();
            DateTime lastMonth = Today.AddMonths(-1);
            Phone.AddRecord(Today, "5", "Food", "Red");
            Phone.AddRecord(lastMonth, "8", "Food", "Red");
            Phone.AddRecord(lastMonth, "3", "Work", "Mango");

            Device.Tap("log");
            Device.Pick("MainPivot", 3);

            string[] categories = Phone.Items("categoryListBox");
            // Today's $5 counts toward both today and this month, while the $8 from last month
            // shows only in the last-month column.
            Assert.Contains("bar(#FFE51400, 12) | Food | $5 today | nothing yesterday | $5 this month | $8 last month", categories);
            // Work has only last month's $3, so this month reads nothing; its yesterday column is
            // not pinned here.
            Assert.Contains(categories, c => c.Contains("| Work | nothing today | ") && c.EndsWith("nothing this month | $3 last month"));
        }

        [Fact]
        public void Categories_LeaveOutTheSameMonthsOfOtherYears()
        {
            Phone.Start();
            // These records carry this month's and last month's numbers but a year earlier, and
            // they must count toward neither.
            Phone.AddRecord(Today.AddYears(-1), "5", "Food", "Red");
            Phone.AddRecord(Today.AddMonths(-1).AddYears(-1), "7", "Food", "Red");

            Device.Tap("log");
            Device.Pick("MainPivot", 3);

            Assert.Equal(new[] { "bar(#FFE51400, 12) | Food | nothing today | nothing yesterday | nothing this month | nothing last month" }, Phone.Items("categoryListBox"));
        }

        [Fact]
        public void Inspect_OpensTheSelectedItem_OrAsksForASelection()
        {
            Phone.Start();
            Phone.Record("3", 1);
            Device.Tap("log");

            // Nothing is selected yet, so inspect shows a message box and the app stays on the
            // pivot.
            Device.Tap("inspect");
            Assert.Contains("! message box: No Item Selected: You must select a recent expense, category, day, or month in order to inspect it. [OK]", Device.Screen());
            Assert.Equal("LogPivotPage", Device.CurrentPage);

            Device.Pick("recentListBox", 0);
            Device.Tap("inspect");
            Assert.Equal("EditExpense", Device.CurrentPage);
        }

        [Fact]
        public void Delete_RemovesTheSelectedExpense_AndClearAllEmptiesTheLogOnOk()
        {
            Phone.Start();
            Phone.Record("1", 0);
            Phone.Record("2", 0);
            Phone.Record("3", 0);
            Device.Tap("log");

            Device.Tap("delete");
            Assert.Contains("You must select a recent item to delete it.", Device.Screen());
            // Index 1 of the newest-first list is the $2 record, so $3 and $1 remain.
            Device.Pick("recentListBox", 1);
            Device.Tap("delete");
            Assert.Equal(new[] { "$3", "$1" }, Phone.Items("recentListBox").Select(i => i.Split(" | ")[2]));
            Assert.Equal(2, Phone.Records().Length);
            // Throws if the app still holds any store file open after the delete.
            Phone.OpenEachFileAlone();

            // Declining the confirmation leaves both records in place.
            Device.Answer(false);
            Device.Tap("clear all");
            Assert.Equal(2, Phone.Records().Length);

            // A non-record file is added before clearing, to check that clear all removes only
            // record files.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication()) store.CreateFile("notes").Dispose();
            Device.Tap("clear all");
            Assert.Empty(Phone.Records());
            Assert.Empty(Phone.Items("recentListBox"));
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Once the 0000-prefixed entries are filtered out, only the settings file and the
                // added notes file remain.
                Assert.Equal(new[] { "__ApplicationSettings", "notes" }, store.GetFileNames().Where(f => !f.StartsWith("0000")).OrderBy(f => f));
            }
        }

        [Fact]
        public void DaySummary_ListsTheDayWithGraphTogglesDeleteAndDone()
        {
            Phone.Start();
            Phone.AddRecord(Today, "30", "Food", "Red");
            Phone.AddRecord(Today.AddMinutes(1), "10", "Work", "Mango");
            Phone.AddRecord(Today.AddMinutes(2), "10", "Gifts", "Teal");
            Phone.AddRecord(Today.AddDays(-1), "99", "Food", "Red");
            Device.Tap("log");
            Device.Pick("MainPivot", 1);
            // Daily index 0 is today, which has three records; yesterday's $99 stays out of the
            // summary.
            Device.Pick("dailyTotalListBox", 0);

            Device.Tap("inspect");

            Assert.Equal("DaySummary", Device.CurrentPage);
            // Newest first; the Teal Gifts record is drawn in grey.
            Assert.Equal(new[] { "bar(#FF808080, 12) | $10 | Gifts", "bar(#FFF09609, 12) | $10 | Work", "bar(#FFE51400, 12) | $30 | Food" }, Phone.Items("dayListBox"));
            Assert.DoesNotContain("Food\nbar(", Device.Screen());
            Device.Tap("graph");
            string graph = Device.Screen();
            Assert.Contains("Work\nbar(#FFF09609, 56) | $10.00", graph);
            Assert.Contains("Food\nbar(#FFE51400, 166) | $30.00", graph);
            // The Gifts $10 appears in the graph under Other, in the same grey.
            Assert.Contains("Other\nbar(#FF808080, 56) | $10.00", graph);
            // The app bar disables the button for the mode already on screen.
            Assert.Contains("app bar (done) (graph, disabled) (list) (delete)", graph);
            Device.Tap("list");
            Assert.Contains("app bar (done) (graph) (list, disabled) (delete)", Device.Screen());

            Device.Pick("dayListBox", 1);
            Device.Tap("delete");
            // Deleting the middle row removes Work, and one of the four record files is gone.
            Assert.Equal(new[] { "bar(#FF808080, 12) | $10 | Gifts", "bar(#FFE51400, 12) | $30 | Food" }, Phone.Items("dayListBox"));
            Assert.Equal(3, Phone.Records().Length);
            Device.Tap("done");
            Assert.Equal("LogPivotPage", Device.CurrentPage);

            Device.Pick("MainPivot", 1);
            // Back on the pivot, index 1 is yesterday's row with its single $99 Food record.
            Device.Pick("dailyTotalListBox", 1);
            Device.Tap("inspect");
            Device.Pick("dayListBox", 0);
            Device.Tap("delete");
            Device.Deactivate();
            // After that only record is deleted, the summary still works through deactivation and
            // activation, and the graph draws Food at $0.00.
            Device.Activate();
            Device.Tap("graph");
            Assert.Contains("Food\nbar(#FFE51400, 1) | $0.00", Device.Screen());
        }

        [Fact]
        public void MonthSummary_ListsTheMonthWithGraphTogglesDeleteAndDone()
        {
            Phone.Start();
            DateTime lastMonth = Today.AddMonths(-1);
            Phone.AddRecord(lastMonth, "20", "General", "Blue");
            Phone.AddRecord(lastMonth.AddDays(-1), "5", "Food", "Red");
            Phone.AddRecord(Today, "99", "Food", "Red");
            Device.Tap("log");
            Device.Pick("MainPivot", 2);
            // Index 1 of the newest-first monthly list is last month with its two records; today's
            // $99 is left out.
            Device.Pick("monthlyTotalListBox", 1);

            Device.Tap("inspect");

            Assert.Equal("MonthSummary", Device.CurrentPage);
            string[] items = Phone.Items("monthListBox");
            Assert.Equal(2, items.Length);
            Assert.StartsWith("bar(#FF1BA1E2, 12) | $20 | General | " + lastMonth.ToString("dddd"), items[0]);
            Device.Tap("graph");
            // The $20 bar draws longer than the $5 one, 221 against 56.
            Assert.Contains("General\nbar(#FF1BA1E2, 221) | $20.00", Device.Screen());
            Assert.Contains("Food\nbar(#FFE51400, 56) | $5.00", Device.Screen());
            Device.Tap("list");
            Device.Pick("monthListBox", 1);
            Device.Tap("delete");
            // Deleting the older Food entry leaves one row in the list and two record files in the
            // store.
            Assert.Single(Phone.Items("monthListBox"));
            Assert.Equal(2, Phone.Records().Length);
            Phone.OpenEachFileAlone();
            Device.Tap("done");
            Assert.Equal("LogPivotPage", Device.CurrentPage);
        }

        [Fact]
        public void CategorySummary_ListsTheCategoryWithDeleteAndDone()
        {
            Phone.Start();
            Phone.AddRecord(Today, "4", "Work", "Mango");
            Phone.AddRecord(Today.AddDays(-40), "6", "Work", "Mango");
            Phone.AddRecord(Today, "9", "Food", "Red");
            Device.Tap("log");
            Device.Pick("MainPivot", 3);
            // The row index is found by content because the category list order is not pinned.
            Device.Pick("categoryListBox", Phone.Items("categoryListBox").ToList().FindIndex(c => c.Contains("| Work |")));

            Device.Tap("inspect");

            Assert.Equal("CategorySummary", Device.CurrentPage);
            Assert.Equal("Work", Phone.Text("PageTitle"));
            string[] items = Phone.Items("tagListBox");
            // Both Work records are listed, the forty-day-old one included, with the newer $4
            // first.
            Assert.Equal(2, items.Length);
            Assert.StartsWith("bar(#FFF09609, 12) | $4 | ", items[0]);
            Device.Pick("tagListBox", 0);
            Device.Tap("delete");
            Assert.Single(Phone.Items("tagListBox"));
            Assert.Equal(2, Phone.Records().Length);
            Device.Tap("done");
            Assert.Equal("LogPivotPage", Device.CurrentPage);
        }
    }
}
