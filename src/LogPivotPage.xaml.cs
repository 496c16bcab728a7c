/*
 * Builds an expense log page from files in isolated storage, where each file name carries an
 * expense's date, time, amount, currency marker, category name and brush, and the file's content
 * is its note. BindRecentList reads every name after the first in sorted order. It fills the
 * recent list, capped at the newest twenty, and the day, month and per-category dictionaries that
 * BindDailyList, BindMonthlyList and BindCategoryList turn into rows, with CalculateSegmentGraph
 * sizing the bar segments. The Loaded handler clears every shared collection and runs the four
 * binders in that order. App bar handlers open detail pages, delete one expense by swapping its
 * file for a zero-year placeholder, or delete all expense files; DeleteFiles rewrites surviving
 * files with their notes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;

namespace Expenser
{
    public partial class LogPivotPage : PhoneApplicationPage
    {
        /// <summary>
        /// Per-day totals keyed by eight-digit year, month and day text, for example "20xx0305"
        /// style keys built from the file name; each value also holds an eight-slot array of
        /// per-category sums.
        /// </summary>
        private Dictionary<string, SegmentBreakdown> dailyAmounts = new Dictionary<string, SegmentBreakdown>();
        /// <summary>
        /// Per-month totals keyed by six-digit year and month text, built the same way as the daily
        /// keys and holding the same eight-slot category sums.
        /// </summary>
        private Dictionary<string, SegmentBreakdown> monthlyAmounts = new Dictionary<string, SegmentBreakdown>();
        /// <summary>
        /// Brush recorded for each expense name the first time that name is read. Its keys also
        /// decide which rows the category pivot shows, because BindCategoryList makes one row per
        /// key.
        /// </summary>
        private Dictionary<string, SolidColorBrush> categoryColors = new Dictionary<string, SolidColorBrush>();
        /// <summary>
        /// Running sums per expense name for today, yesterday, this month and last month.
        /// BindRecentList fills them and BindSpecificCategoryValue formats them.
        /// </summary>
        private Dictionary<string, double> categoryTodaysAmounts = new Dictionary<string, double>();
        private Dictionary<string, double> categoryYesterdaysAmounts = new Dictionary<string, double>();
        private Dictionary<string, double> categoryMonthlyAmounts = new Dictionary<string, double>();
        private Dictionary<string, double> categoryLastMonthAmounts = new Dictionary<string, double>();
        /// <summary>
        /// File name to note text, filled and consumed only inside DeleteFiles so notes can be
        /// written back after their files are recreated.
        /// </summary>
        private Dictionary<string, string> expenseNotes = new Dictionary<string, string>();
        /// <summary>
        /// Bound to the recent list box; because it is observable, removing an item in
        /// ApplicationBar_Delete updates the list on screen at once.
        /// </summary>
        private ObservableCollection <Expense> expensesCollection = new ObservableCollection<Expense>();
        /// <summary>
        /// After BindRecentList this refers to the same list object as expenses, not a separate
        /// copy, so clearing either clears both.
        /// </summary>
        private List<Expense> expensesCopy = new List<Expense>();
        /// <summary>
        /// Parsed expenses in ascending file-name order, trimmed to the newest twenty and then
        /// reversed so the newest comes first.
        /// </summary>
        private List<Expense> expenses = new List<Expense>();
        private List<Expense> expensesToSave = new List<Expense>();
        /// <summary>
        /// One file-name-only entry per parsed expense; when there are more than twenty, it is cut
        /// down to the older ones that the recent list does not show.
        /// </summary>
        private List<Expense> tempExpenses = new List<Expense>();
        /// <summary>
        /// Together with itemsCleared, gates DeleteFiles: the rewrite runs only when deleted is
        /// true and a clear-all has not happened.
        /// </summary>
        private bool deleted;
        private bool itemsCleared;
        /// <summary>
        /// Set once more than twenty expenses are read; DeleteFiles then also carries the hidden
        /// older expenses in tempExpenses into the save list.
        /// </summary>
        private bool greaterThanTwenty;
        private PhoneApplicationService phoneAppService = PhoneApplicationService.Current;
        private LicenseInformation license = new LicenseInformation();
        /// <summary>
        /// When true, amounts in the day, month and category views are prefixed with the
        /// "CurrencyMarker" string from application state instead of the culture's currency symbol.
        /// </summary>
        private bool overrideCurrency;
        private System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
        /// <summary>
        /// Read from the "DisplaySegments" state entry on load; when false, the daily and monthly
        /// rows are built without segment data.
        /// </summary>
        private bool displaySegments = true;
        /// <summary>
        /// Tag set used for category indexes, brushes and segment fills. BindRecentList replaces it
        /// with a "CustomTagSet" from state when one exists, so CalculateSegmentGraph must run
        /// after it.
        /// </summary>
        private TagSet tagset = new TagSet();
        
        public LogPivotPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bind the data to the list variables.
        /// </summary>
        private void BindRecentList()
        {
            // Placeholder only; each parsed expense overwrites it with its own weekday and
            // day/month text before it is used.
            string overviewDate = "1/1";

            object customTagSet;
            // A custom tag set stored in application state takes the place of the default one for
            // matching names to category indexes.
            if (phoneAppService.State.TryGetValue("CustomTagSet", out customTagSet))
            {
                tagset = (TagSet)customTagSet;
            }

            if (phoneAppService.State.ContainsKey("OverrideCurrency"))
            {
                object ocBool;
                if (phoneAppService.State.TryGetValue("OverrideCurrency", out ocBool))
                {
                    overrideCurrency = (bool)ocBool;
                }
            }

            // Each expense lives only in its file name (plus note content), so the whole store is
            // enumerated and every name is parsed by fixed character positions.
            using (var expenseFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string[] fileNames = expenseFile.GetFileNames();
                // Sorting puts the settings file first, so it is the name skipped, and orders the
                // expenses by their leading date text.
                Array.Sort(fileNames);
                string[] sortedFiles = fileNames.Skip(1).ToArray();
 
                foreach (string expense in sortedFiles)
                {
                    // Name layout by position: 0-3 year, 5-6 month, 8-9 day, 11-12 hour, 14-15
                    // minute, 17-18 second, 20-27 amount, then the currency marker, the
                    // 15-character name and the brush, with the later fields shifted by m.
                    string t = expense;
                    // Offset for the fields after the amount: stays 1 when the amount uses all
                    // eight characters, and becomes 0 when it uses only seven.
                    int m = 1;
                    string year = t.Substring(0, 4);
                    string month = t.Substring(5, 2);
                    string day = t.Substring(8, 2);
                    // A year of "0000" marks an expense deleted through ApplicationBar_Delete,
                    // which leaves an empty placeholder with that prefix, so those names are
                    // passed over here.
                    if (year == "0000")
                    {
                        continue;
                    }
                    // Keys for the daily and monthly dictionaries; for a name starting with year
                    // Y, month 03 and day 05 they are "Y0305" and "Y03".
                    string combinedDate = year + month + day;
                    string monthCombined = year + month;
                    string hours = t.Substring(11, 2);
                    string minutes = t.Substring(14, 2);
                    string seconds = t.Substring(17, 2);
                    // Stays a single space when reading fails; otherwise the full content of the
                    // expense's own file becomes its note.
                    string expenseNote = " ";
                    try
                    {
                        // Open the note associated with this expense (if it has one)
                        using (StreamReader readFile = new StreamReader(expenseFile.OpenFile(expense, System.IO.FileMode.Open, System.IO.FileAccess.Read)))
                            expenseNote = readFile.ReadToEnd();
                    }
                    catch
                    {
                        // Do nothing if there's an error opening the note file; we don't care about the note if it's broken.
                    }
                    // Builds the full timestamp from the six two- and four-digit fields so it can
                    // be compared with today and used for display and sorting.
                    DateTime date = new DateTime(int.Parse(year), int.Parse(month), int.Parse(day), int.Parse(hours), int.Parse(minutes), int.Parse(seconds));
                    bool today = false;
                    bool yesterday = false;
                    bool thisMonth = false;
                    bool lastMonth = false;

                    // Several flags can be true at once, for example today and thisMonth, which is
                    // why the month sums below exclude today and yesterday to avoid counting an
                    // expense twice.
                    if (date.Date == DateTime.Now.Date)
                        today = true;

                    // True when the expense falls on the calendar day before today, even across a
                    // month or year boundary.
                    if (date.Date.AddDays(1) == DateTime.Now.Date)
                        yesterday = true;

                    if (date.Date.Month == DateTime.Now.Month && date.Date.Year == DateTime.Now.Year)
                        thisMonth = true;

                    // AddMonths(-1) handles the year change: during month 1 this matches month 12
                    // of the prior year.
                    if (date.Date.Month == DateTime.Now.AddMonths(-1).Month && date.Date.Year == DateTime.Now.AddMonths(-1).Year)
                        lastMonth = true;

                    // Full weekday name from the current culture, followed by day/month or
                    // month/day depending on whether the culture's month-day pattern begins with
                    // the day, for example "Tuesday, 5/3" against "Tuesday, 3/5".
                    overviewDate = date.ToString("dddd");
                    if (cultureInfo.DateTimeFormat.MonthDayPattern.StartsWith("d"))
                    {
                        overviewDate += ", " + date.Day + "/" + date.Month;
                    }
                    else
                    {
                        overviewDate += ", " + date.Month + "/" + date.Day;
                    }


                    // Eight characters padded with leading '-'. If the eighth is not '0' it is not
                    // part of the amount: "--12.50-" becomes "--12.50" with m = 0, while
                    // "---12.50" keeps all eight characters with m = 1.
                    string amount = t.Substring(20, 8);
                    var lastPlace = amount.ElementAt(7);
                    if (lastPlace.ToString() != "0")
                    {
                        m = 0;
                        amount = amount.Substring(0, 7);
                    }
                    char[] neg = {'-'};
                    // Strips the '-' padding, so "--12.50" becomes "12.50" and parses to 12.5; any
                    // text that does not parse leaves the amount at 0.0 without failing the file.
                    amount = amount.TrimStart(neg);
                    double doubleAmount = 0.0;
                    try
                    {
                        doubleAmount = Double.Parse(amount);
                    }
                    catch
                    {
                        ;
                    }
                    // Single-character currency marker after the amount: "0" uses the culture's
                    // symbol, "1" to "4" use fixed symbols, and any other value leaves the amount
                    // text with no symbol.
                    string marker = t.Substring(28 + m, 1);

                    switch (marker)
                    {
                        case "0":
                            amount = cultureInfo.NumberFormat.CurrencySymbol + amount;
                            break;
                        case "1":
                            amount = "$" + amount;
                            break;
                        case "2":
                            amount = "€" + amount;
                            break;
                        case "3":
                            amount = "£" + amount;
                            break;
                        case "4":
                            amount = "¥" + amount;
                            break;
                    }
 
                    // The category name is 15 characters padded with leading '-', which are
                    // trimmed, so a short name matches tag names exactly.
                    string expenseName = t.Substring(32 + m, 15);
                    expenseName = expenseName.TrimStart(neg);
                    // Brush name runs from position 48 + m up to four characters before the end;
                    // with a 70-character name and m = 1 it takes characters 49 to 65.
                    string expenseBrush = t.Substring(48 + m, t.Length - 52 - m);
                    // Slot 7 of the eight category totals collects expenses whose name matches no
                    // tag; if several tags share the name, the last match wins.
                    int categoryIndex = 7; // default category - just in case
                    foreach (Tag tag in this.tagset.CurrentTags)
                    {
                        if (expenseName == tag.Name)
                        {
                            categoryIndex = tag.Index;
                        }
                    }

                    // Build a dictionary of sum expenses by date
                    // If this expense time is not already in the dictionary, add it
                    if (!dailyAmounts.ContainsKey(combinedDate))
                    {
                        dailyAmounts.Add(combinedDate, new SegmentBreakdown { TotalSpending = doubleAmount });
                        dailyAmounts[combinedDate].CategoryTotals = new Double[8];
                        dailyAmounts[combinedDate].CategoryTotals[categoryIndex] = doubleAmount;
                    }
                    // Otherwise add this amount to the dictionary element that's already there
                    else
                    {
                        dailyAmounts[combinedDate].TotalSpending += doubleAmount;
                        dailyAmounts[combinedDate].CategoryTotals[categoryIndex] += doubleAmount;
                    }

                    // Try to add the amount to the monthlyAmounts array
                    if (!monthlyAmounts.ContainsKey(monthCombined))
                    {
                        monthlyAmounts.Add(monthCombined, new SegmentBreakdown { TotalSpending = doubleAmount });
                        monthlyAmounts[monthCombined].CategoryTotals = new Double[8];
                        monthlyAmounts[monthCombined].CategoryTotals[categoryIndex] = doubleAmount;
                    }
                    else
                    {
                        monthlyAmounts[monthCombined].TotalSpending += doubleAmount;
                        monthlyAmounts[monthCombined].CategoryTotals[categoryIndex] += doubleAmount;
                    }
                    
                    // test if this expense's category has a color assigned to it
                    TagSet tagset = new TagSet();
                    tagset.SetColorTags();
                    SolidColorBrush color = new SolidColorBrush();
                    foreach (Tag tag in tagset.CurrentTags)
                    {
                        if ((tag.BrushName == expenseBrush) && (tag.Name == expenseName))
                        {
                            color = tag.Brush;
                        }
                        else
                        {
                            color = new SolidColorBrush(Colors.Gray);
                        }
                    }

                    if (today)
                    {
                        // The first expense of a name today also adds to the monthly sum. From
                        // then on categoryMonthlyAmounts always holds that name, so the else
                        // branch can index it directly.
                        if (!categoryTodaysAmounts.ContainsKey(expenseName))
                        {
                            categoryTodaysAmounts.Add(expenseName, doubleAmount);
                            if (!categoryMonthlyAmounts.ContainsKey(expenseName))
                            {
                                categoryMonthlyAmounts.Add(expenseName, doubleAmount);
                            }
                            else
                            {
                                categoryMonthlyAmounts[expenseName] = categoryMonthlyAmounts[expenseName] + doubleAmount;
                            }
                            if (!categoryColors.ContainsKey(expenseName))
                            {
                                categoryColors.Add(expenseName, color);
                            }
                        }
                        else
                        {
                            categoryTodaysAmounts[expenseName] = categoryTodaysAmounts[expenseName] + doubleAmount;
                            categoryMonthlyAmounts[expenseName] = categoryMonthlyAmounts[expenseName] + doubleAmount;
                        }
                    }

                    if (yesterday)
                    {
                        // Yesterday can lie in the previous month, for example on day 1. The month
                        // check sends the amount to this month's or last month's sum, so the
                        // lastMonth block below skips yesterday.
                        if (!categoryYesterdaysAmounts.ContainsKey(expenseName))
                        {
                            categoryYesterdaysAmounts.Add(expenseName, doubleAmount);
                            if (date.Month == DateTime.Now.Month)
                            {
                                if (!categoryMonthlyAmounts.ContainsKey(expenseName))
                                {
                                    categoryMonthlyAmounts.Add(expenseName, doubleAmount);
                                }
                                else
                                {
                                    categoryMonthlyAmounts[expenseName] = categoryMonthlyAmounts[expenseName] + doubleAmount;
                                }
                            }
                            else
                            {
                                if (!categoryLastMonthAmounts.ContainsKey(expenseName))
                                {
                                    categoryLastMonthAmounts.Add(expenseName, doubleAmount);
                                }
                                else
                                {
                                    categoryLastMonthAmounts[expenseName] = categoryLastMonthAmounts[expenseName] + doubleAmount;
                                }
                            }
                        }
                        else
                        {
                            categoryYesterdaysAmounts[expenseName] = categoryYesterdaysAmounts[expenseName] + doubleAmount;
                            if (date.Month == DateTime.Now.Month)
                            {
                                categoryMonthlyAmounts[expenseName] = categoryMonthlyAmounts[expenseName] + doubleAmount;
                            }
                        }
                    }

                    // Today and yesterday already added themselves to the monthly sum above, so
                    // this block covers only the remaining days of the current month.
                    if (thisMonth && !today && !yesterday)
                    {
                        if (!categoryMonthlyAmounts.ContainsKey(expenseName))
                        {
                            categoryMonthlyAmounts.Add(expenseName, doubleAmount);
                        }
                        else
                        {
                            categoryMonthlyAmounts[expenseName] = categoryMonthlyAmounts[expenseName] + doubleAmount;
                        }
                    }

                    // Excluding yesterday keeps a last-month expense from yesterday from being
                    // added twice, since the yesterday block already put it in
                    // categoryLastMonthAmounts.
                    if (lastMonth && !yesterday)
                    {
                        if (!categoryLastMonthAmounts.ContainsKey(expenseName))
                        {
                            categoryLastMonthAmounts.Add(expenseName, doubleAmount);
                        }
                        else
                        {
                            categoryLastMonthAmounts[expenseName] = categoryLastMonthAmounts[expenseName] + doubleAmount;
                        }
                    }

                    // The category row brush is fixed at the first expense of each name and is
                    // recorded before the recent-list brush override below; BindCategoryList
                    // reapplies tag brushes itself.
                    if (!categoryColors.ContainsKey(expenseName))
                    {
                        categoryColors.Add(expenseName, color);
                    }

                    // For the recent list only, an expense whose name matches a tag in the page's
                    // tag set takes that tag's brush.
                    foreach (Tag tag in this.tagset.CurrentTags)
                    {
                        if (tag.Name == expenseName)
                        {
                            color = tag.Brush;
                        }
                    }

                    // the rest is for recent list #
                    expenses.Add(new Expense 
                    { 
                        Name = expenseName,
                        DisplayAmount = amount,
                        Fill = color,
                        DisplayDate = overviewDate + " @ " + date.ToShortTimeString(),
                        EntryDateTime = date,
                        FileName = t,
                        Note = expenseNote
                    });
                                
                    // Keeps the same position as the expense just added, so after trimming both
                    // lists split the sorted files at the same point.
                    tempExpenses.Add(new Expense { FileName = t }); // temp file reference for 20 or under
                }
            }

            // Both lists have one entry per parsed file, so their counts are equal at this point.
            if (tempExpenses.Count > 20)
                greaterThanTwenty = true; // If there's more than 20 expenses, we'll need to use the temp expense list to save the others
                   
            // Cuts tempExpenses from the end down to the oldest Count minus twenty: with 25 parsed
            // expenses it keeps the first 5, which are the ones the next loop removes from
            // expenses.
            while (tempExpenses.Count > expenses.Count - 20 && greaterThanTwenty)
                tempExpenses.RemoveAt(tempExpenses.Count - 1);

            while (expenses.Count > 20) // Any amount remaining is eliminated due to our limit of 20
                expenses.RemoveAt(0);

            expenses.Reverse(); // Reverse previous Reverse() issue
            // The collection is filled item by item because the list box is bound to this
            // observable instance.
            expenses.ForEach(Expense => expensesCollection.Add(Expense));
            expensesCopy = expenses;
            // The overflow references end up newest first, the same order as the recent list.
            tempExpenses.Reverse();
            recentListBox.ItemsSource = expensesCollection;
        }

        /// <summary>
        /// Bind the Daily Summary
        /// </summary>
        private void BindDailyList()
        {
            List<SegmentBreakdown> dailyTotalsList = new List<SegmentBreakdown>();

            if (dailyAmounts != null)
            {
                // Days were inserted oldest first while the sorted files were read; the list built
                // here is reversed at the end.
                for (int i = 0; i < dailyAmounts.Count; i++)
                {
                    var dict = dailyAmounts.ElementAt(i);
                    if (displaySegments)
                    {
                        // Magnification 1.2 pixels per unit with a 360-pixel cap;
                        // CalculateSegmentGraph writes fill, length and margin arrays into the
                        // same breakdown, which are copied below.
                        CalculateSegmentGraph(dict, .2*6, 360);
                    }
                    // Pads one-decimal totals to two places: 12.5 becomes "12.50", while 12.25 and
                    // 12 are shown as their plain ToString text.
                    String displayTotalSpending = dict.Value.TotalSpending.ToString();
                    Double roundTotalDaily = Math.Round(dict.Value.TotalSpending, 2);
                    if (roundTotalDaily == Math.Round(roundTotalDaily, 1) && roundTotalDaily != Math.Round(roundTotalDaily))
                    {
                        displayTotalSpending = roundTotalDaily.ToString() + "0";
                    }
                    // With override on, the state marker is prefixed when present; if it is absent
                    // the amount gets no symbol at all.
                    if (overrideCurrency)
                    {
                        if (phoneAppService.State.ContainsKey("CurrencyMarker"))
                        {
                            object cmObj;
                            if (phoneAppService.State.TryGetValue("CurrencyMarker", out cmObj))
                            {
                                string cmString = (string)cmObj;
                                displayTotalSpending = cmString + displayTotalSpending;
                            }
                        }
                    }
                    else
                    {
                        displayTotalSpending = cultureInfo.NumberFormat.CurrencySymbol + displayTotalSpending;
                    }
                    // Rebuilds a date from the yyyyMMdd key; the fixed 01:01:01 time is only
                    // filler, as rows show the date alone.
                    string combinedDate = dict.Key.ToString();
                    string year = combinedDate.Substring(0, 4);
                    string month = combinedDate.Substring(4, 2);
                    string day = combinedDate.Substring(6, 2);
                    int hours = 1;
                    int minutes = 1;
                    int seconds = 1;
                    DateTime creationDateTime = new DateTime(int.Parse(year), int.Parse(month), int.Parse(day), hours, minutes, seconds);
                    string overviewDate = "1/1";
                    if (cultureInfo.DateTimeFormat.MonthDayPattern.StartsWith("d"))
                    {
                        overviewDate = creationDateTime.Day + "/" + creationDateTime.Month;
                    }
                    else
                    {
                        overviewDate = creationDateTime.Month + "/" + creationDateTime.Day;
                    }
                    // CreationDate is what ApplicationBar_Inspect turns back into the day
                    // parameter for the day summary page.
                    SegmentBreakdown daySpend = new SegmentBreakdown 
                    { 
                        DisplayAmount = displayTotalSpending,
                        DisplayDate = creationDateTime.ToString("dddd") + ", " + overviewDate,
                        SegmentFill = dict.Value.SegmentFill,
                        SegmentLength = dict.Value.SegmentLength,
                        SegmentMargin = dict.Value.SegmentMargin,
                        CreationDate = creationDateTime
                    };
                    dailyTotalsList.Add(daySpend);
                }
                dailyTotalsList.Reverse();  // most recent should bubble to top
                dailyTotalListBox.ItemsSource = dailyTotalsList;
            }
        }
     
        /// <summary>
        /// Bind the Monthly Summary
        /// </summary>
        private void BindMonthlyList()
        {
            List<SegmentBreakdown> monthlyTotalsList = new List<SegmentBreakdown>();

            foreach (var dict in monthlyAmounts)
            {
                if (displaySegments)
                {
                    // Monthly totals are larger, so the magnification is 0.3; a total of 2000
                    // would give 610 pixels and is capped at 360.
                    CalculateSegmentGraph(dict, .3, 360);
                }
                String displayTotalSpending = dict.Value.TotalSpending.ToString();
                // Same two-decimal padding as the daily rows: 40.1 is shown as "40.10".
                Double roundTotalMonth = Math.Round(dict.Value.TotalSpending, 2);
                if (roundTotalMonth == Math.Round(roundTotalMonth, 1) && roundTotalMonth != Math.Round(roundTotalMonth))
                {
                    displayTotalSpending = roundTotalMonth.ToString() + "0";
                }
                if (overrideCurrency)
                {
                    if (phoneAppService.State.ContainsKey("CurrencyMarker"))
                    {
                        object cmObj;
                        if (phoneAppService.State.TryGetValue("CurrencyMarker", out cmObj))
                        {
                            string cmString = (string)cmObj;
                            displayTotalSpending = cmString + displayTotalSpending;
                        }
                    }
                }
                else
                {
                    displayTotalSpending = cultureInfo.NumberFormat.CurrencySymbol + displayTotalSpending;
                }
                string combinedMonth = dict.Key.ToString();
                string year = combinedMonth.Substring(0, 4);
                string month = combinedMonth.Substring(4, 2);
                int day = 1;
                int hours = 1;
                int minutes = 1;
                int seconds = 1;
                // Each month row is dated on day 1, which ApplicationBar_Inspect turns into the
                // month and year parameter.
                DateTime creationDateTime = new DateTime(int.Parse(year), int.Parse(month), day, hours, minutes, seconds);
                // Full month name and four-digit year in the current culture.
                string overviewDate = creationDateTime.ToString("MMMM yyyy");
                SegmentBreakdown monthSpends = new SegmentBreakdown 
                { 
                    DisplayAmount = displayTotalSpending,
                    DisplayDate = overviewDate,
                    SegmentFill = dict.Value.SegmentFill,
                    SegmentLength = dict.Value.SegmentLength,
                    SegmentMargin = dict.Value.SegmentMargin,
                    CreationDate = creationDateTime
                };
                monthlyTotalsList.Add(monthSpends);
            }
                monthlyTotalsList.Reverse();  // most recent should bubble to top
                monthlyTotalListBox.ItemsSource = monthlyTotalsList;
        }
        
        /// <summary>
        /// Bind the Category list
        /// </summary>
        private void BindCategoryList()
        {
            // Each period dictionary is turned into formatted amounts with brushes; only the
            // display amounts are looked up below, matched by category name.
            List<AggregateTotal> categoryTodaysSpend = BindSpecificCategoryValue(categoryTodaysAmounts);
            List<AggregateTotal> categoryYesterdaysSpend = BindSpecificCategoryValue(categoryYesterdaysAmounts);
            List<AggregateTotal> categoryMonthlySpend = BindSpecificCategoryValue(categoryMonthlyAmounts);
            List<AggregateTotal> categoryLastMonthSpend = BindSpecificCategoryValue(categoryLastMonthAmounts);
            List<CategoryBreakdown> categoriesList = new List<CategoryBreakdown>();

            // Default tags apply unless a custom tag set is stored in state, in which case it
            // replaces them before any brush is chosen.
            TagSet tagset = new TagSet();
            tagset.SetTagsToDefault();
            String currencySignString = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
            // Possibly unused? Overall currency marker appears to have been replaced by xaml with segment max label. Overridden amounts are marked on the
            // amounts themselves.
            if (overrideCurrency)
            {
                object cmObj;
                if (phoneAppService.State.TryGetValue("CurrencyMarker", out cmObj))
                {
                    string cmString = (string)cmObj;
                    currencySignString = cmString;
                }
            }
            object customTagSet;
            if (phoneAppService.State.TryGetValue("CustomTagSet", out customTagSet))
            {
                tagset = (TagSet)customTagSet;
            }
            // One row per name in categoryColors, which holds every expense name read; each period
            // starts with a "nothing" text and is replaced only when that period has a sum for the
            // name.
            foreach (var dict in categoryColors)
            {
                CategoryBreakdown categories = new CategoryBreakdown
                {
                    CategoryName = dict.Key,
                    CategoryBrush = dict.Value,
                    TodaysTotal = "nothing today",
                    YesterdaysTotal = "nothing yesterday",
                    MonthlyTotal = "nothing this month",
                    LastMonthTotal = "nothing last month"
                };
                // A tag with the same name overrides the brush recorded while reading files.
                foreach (Tag tag in tagset.CurrentTags)
                {
                    if (categories.CategoryName == tag.Name)
                    {
                        categories.CategoryBrush = tag.Brush;
                    }
                }
                // Names are unique keys in each source dictionary, so at most one aggregate
                // matches per period.
                foreach (AggregateTotal aggregate in categoryTodaysSpend)
                {
                    if (aggregate.CategoryName == categories.CategoryName)
                    {
                            categories.TodaysTotal = aggregate.DisplayAmount + " today"; // get today's total for this category, if any            
                    }
                }
                foreach (AggregateTotal aggregate in categoryYesterdaysSpend)
                {
                    if (aggregate.CategoryName == categories.CategoryName)
                    {
                        categories.YesterdaysTotal = aggregate.DisplayAmount + " yesterday"; // get yesterday's total for this category, if any
                    }
                }
                foreach (AggregateTotal aggregate in categoryMonthlySpend)
                {
                    if (aggregate.CategoryName == categories.CategoryName)
                    {
                        categories.MonthlyTotal = aggregate.DisplayAmount + " this month"; // get monthly total for this category, if any
                    }
                }
                foreach (AggregateTotal aggregate in categoryLastMonthSpend)
                {
                    if (aggregate.CategoryName == categories.CategoryName)
                    {
                        categories.LastMonthTotal = aggregate.DisplayAmount + " last month"; // get last month's total for this category, if any
                    }
                }
                categoriesList.Add(categories);
            }
            categoryListBox.ItemsSource = categoriesList;
        }

        /// <summary>
        /// Binds a specific dictionary like monthly or yesterday or whatever
        /// </summary>
        private List<AggregateTotal> BindSpecificCategoryValue(Dictionary<string, double> categoryDictionary)
        {
            // Formats each name's sum with the same two-decimal padding and currency rule as the
            // day and month rows, and pairs it with its recorded brush.
            List<AggregateTotal> totalList = new List<AggregateTotal>();

            foreach (var dict in categoryDictionary)
            {
                string displayTotalSpending = dict.Value.ToString();
                Double roundTotalDaily = Math.Round(dict.Value, 2);
                if (roundTotalDaily == Math.Round(roundTotalDaily, 1) && roundTotalDaily != Math.Round(roundTotalDaily))
                {
                    displayTotalSpending = roundTotalDaily.ToString() + "0";
                }
                if (overrideCurrency)
                {
                    if (phoneAppService.State.ContainsKey("CurrencyMarker"))
                    {
                        object cmObj;
                        if (phoneAppService.State.TryGetValue("CurrencyMarker", out cmObj))
                        {
                            string cmString = (string)cmObj;
                            displayTotalSpending = cmString + displayTotalSpending;
                        }
                    }
                }
                else
                {
                    displayTotalSpending = cultureInfo.NumberFormat.CurrencySymbol + displayTotalSpending;
                }

                string dictKey = dict.Key;

                // Fallback brush for a name with no entry in categoryColors; the loop below
                // replaces it when the name is found.
                SolidColorBrush dictBrush = new SolidColorBrush(Color.FromArgb(255, 0, 171, 169));
                foreach (var colorDict in categoryColors)
                {
                    if (colorDict.Key == dictKey)
                    {
                        dictBrush = colorDict.Value;
                    }
                }

                totalList.Add(new AggregateTotal
                {
                    DisplayAmount = displayTotalSpending,
                    CategoryName = dictKey,
                    CategoryBrush = dictBrush
                });
            }

            // The result is reversed before returning; BindCategoryList matches by name, so this
            // order does not affect the category rows.
            totalList.Reverse();
            return totalList;
        }

        /// <summary>
        /// Calculates the segment portions for the SegmentBreakdown class and adds them to the segBreakdown collection. Will draw the size of each segment in the main pivot's chart.
        /// </summary>
        /// <param name="segBreakdown">The working KeyValuePair</param>
        /// <param name="magFactor">The general magnifying factor, depends on the process in the UI.</param>
        /// <param name="maxLength">The maximum number of pixels that the chart can be.
        /// When magnifying too far, categories can overlap due to each segment starting where the
        /// last one ended, which is a problem that has cropped up with daily segments. Think of
        /// maxLength as the maximum pixel width that the chart can be.</param>
        private void CalculateSegmentGraph(KeyValuePair<string, SegmentBreakdown> segBreakdown, double magFactor, int maxLength)
        {
            // The three arrays are replaced on every call, so running a binder again recomputes
            // the segments rather than adding to old ones.
            segBreakdown.Value.SegmentFill = new SolidColorBrush[8];
            segBreakdown.Value.SegmentMargin = new string[8];
            segBreakdown.Value.SegmentLength = new int[8];
            int extraLengths = -1; // The first extra margin can be ignored; it does not affect segment size, only spaces between segments.
            // Bar length grows with spending plus a 10-pixel base: a day total of 50 at
            // magnification 1.2 gives 70 pixels, never more than maxLength.
            int totalLength = (int)Math.Round(segBreakdown.Value.TotalSpending * magFactor + 10, 0);
            if (totalLength > maxLength)
                totalLength = maxLength;
            for (int i = 0; i < 8; i++)
            {
                // Each category's share of the bar: with totals 30 and 20 out of 50 and a 70-pixel
                // bar, slots 0 and 3 get 42 and 28 pixels.
                segBreakdown.Value.SegmentLength[i] = (short)Math.Round(segBreakdown.Value.CategoryTotals[i] / segBreakdown.Value.TotalSpending * totalLength, 0);
                if (segBreakdown.Value.CategoryTotals[i] > 0)
                {
                    extraLengths += 1;
                }
                // Offset equals the lengths of all earlier slots plus 2 pixels per earlier
                // non-empty category; for the example above slot 0 gets 0 and slot 3 gets 42 + 2 =
                // 44.
                int sumSegmentLengthMargin = 0;
                for (int j = 0; j < i; j++)
                {
                    sumSegmentLengthMargin += segBreakdown.Value.SegmentLength[j];
                }
                sumSegmentLengthMargin += 2 * extraLengths;
                // Offset goes in the third field of a left, top, right, bottom thickness string,
                // with a fixed 10 at the end.
                segBreakdown.Value.SegmentMargin[i] = "0,0," + sumSegmentLengthMargin.ToString() + ",10";
            }

            // A slot with spending takes the brush of the tag whose index equals the slot; slot 7
            // is set to gray when the current tag does not claim it, and empty slots stay null.
            foreach (Tag tag in tagset.CurrentTags)
            {
                for (int i = 0; i < 8; i++)
                {
                    if ((segBreakdown.Value.CategoryTotals[i] > 0) && (tag.Index == i))
                    {
                        segBreakdown.Value.SegmentFill[i] = tag.Brush;
                    }
                    else if (i == 7)
                    {
                        segBreakdown.Value.SegmentFill[i] = new SolidColorBrush(Colors.Gray);
                    }
                }
            }
        }

        /// <summary>
        /// Go back to the main page.
        /// </summary>
        private void ApplicationBar_Back(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Expenser;component/MainPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// If an item is selected, inspect it; otherwise, tell the user to select an item.
        /// </summary>
        private void ApplicationBar_Inspect(object sender, EventArgs e)
        {
            string day;
            string month;
            // Pivot items map to lists by index: 0 recent, 1 daily, 2 monthly, 3 category. A
            // selection counts only on the pivot item currently shown.
            if (dailyTotalListBox.SelectedItem != null && MainPivot.SelectedIndex == 1)
            {
                SegmentBreakdown Spend = (SegmentBreakdown)dailyTotalListBox.SelectedItem;
                DateTime date = Spend.CreationDate;
                day = date.Day.ToString();
                month = date.Month.ToString();
                // Zero-padding keeps the parameter fixed-width: day 5 of month 3 becomes "0503"
                // followed by the four-digit year.
                if (day.Length == 1)
                {
                    day = "0" + date.Day.ToString();
                }
                if (month.Length == 1)
                {
                    month = "0" + date.Month.ToString();
                }
                string send = day + month + date.Year.ToString();  // Uses DDMMYYYY
                string target = String.Format("/Expenser;component/DaySummary.xaml?day={0}", send); // Passes it over as DDMMYYYY
                NavigationService.Navigate(new Uri(target, UriKind.Relative));
            }

            if (monthlyTotalListBox.SelectedItem != null && MainPivot.SelectedIndex == 2)
            {
                SegmentBreakdown Spend = (SegmentBreakdown)monthlyTotalListBox.SelectedItem;
                DateTime date = Spend.CreationDate;
                month = date.Month.ToString();
                if (month.Length == 1)
                {
                    month = "0" + date.Month.ToString();
                }
                // Month parameter is two-digit month then four-digit year, for example "03"
                // followed by the year.
                string send = month + date.Year.ToString();
                string target = String.Format("/Expenser;component/MonthSummary.xaml?month={0}", send);
                NavigationService.Navigate(new Uri(target, UriKind.Relative));
            }

            if (categoryListBox.SelectedItem != null && MainPivot.SelectedIndex == 3)
            {
                CategoryBreakdown Spend = (CategoryBreakdown)categoryListBox.SelectedItem;
                string categoryTagName = Spend.CategoryName;
                // The category name goes into the query string as it stands, without escaping.
                string target = String.Format("/Expenser;component/CategorySummary.xaml?tag={0}", categoryTagName);
                NavigationService.Navigate(new Uri(target, UriKind.Relative));
            }

            if (recentListBox.SelectedItem != null && MainPivot.SelectedIndex == 0)
            {
                Expense expenseHandle = (Expense)recentListBox.SelectedItem;
                // The edit page receives the file name through application state, not the query
                // string; back=log is passed in the query.
                phoneAppService.State["ExpenseEditFilename"] = expenseHandle.FileName;
                NavigationService.Navigate(new Uri("/Expenser;component/EditExpense.xaml?back=log", UriKind.Relative));
            }
        
            // The message appears only when no list has a selection, so a selection left on
            // another pivot item suppresses it without navigating.
            if (recentListBox.SelectedItem == null && dailyTotalListBox.SelectedItem == null && monthlyTotalListBox.SelectedItem == null && categoryListBox.SelectedItem == null)
            {
                MessageBox.Show("You must select a recent expense, category, day, or month in order to inspect it.", "No Item Selected", MessageBoxButton.OK);
            }
            
        }

        /// <summary>
        /// Delete all expense records
        /// </summary>
        private void ApplicationBar_ClearAll(object sender, EventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("This will delete all recorded expenses. Are you sure you want to do this?", "Warning!", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                using (var expenseFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    string[] fileNames = expenseFile.GetFileNames();
                    // As in loading, the names are sorted and the first, the settings file, is
                    // kept. Only later names containing ".txt" are deleted; entries that do not
                    // qualify stay null and are passed over.
                    Array.Sort(fileNames);
                    // With only the first file present there is nothing to delete, and sortedFiles
                    // would be empty anyway.
                    if (fileNames.Count() > 1)
                    {
                        string[] sortedFiles = new string[fileNames.Length - 1];
                        for (int i = 1; i < fileNames.Length; i++)
                        {
                            if (fileNames[i].Contains(".txt"))
                            {
                                sortedFiles[i - 1] = fileNames[i];
                            }
                        }
                        
                        foreach (string expense in sortedFiles)
                        {
                            if (expense != null && expenseFile.FileExists(expense))
                            {
                                try
                                {
                                    expenseFile.DeleteFile(expense);
                                }
                                catch
                                {
                                    MessageBox.Show("Error deleting file. Please restart the application and try again.", "File access error", MessageBoxButton.OK);
                                    NavigationService.Navigate(new Uri("/Expenser;component/MainPage.xaml", UriKind.Relative));
                                }
                            }
                        }
                    }
                }
                // Marks the page as cleared so DeleteFiles does not try to rewrite files that were
                // just removed; the lists are unbound rather than rebuilt.
                itemsCleared = true;
                recentListBox.ItemsSource = null; // clear the list #
                dailyTotalListBox.ItemsSource = null; // clear the list #
                monthlyTotalListBox.ItemsSource = null; // clear the list #
                categoryListBox.ItemsSource = null;
            }
        }

        /// <summary>
        /// Delete a selected expense record
        /// </summary>
        private void ApplicationBar_Delete(object sender, EventArgs e)
        {
            if (recentListBox.SelectedItem != null)
            {
                if (MainPivot.SelectedIndex == 0)
                {
                    Expense expenseHandle = (Expense)recentListBox.SelectedItem;
                    // Removing from the observable collection updates the list at once; the
                    // expenses list is left unchanged.
                    expensesCollection.Remove(expenseHandle);
 
                    using (var expenseFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (expenseFile.FileExists(expenseHandle.FileName))
                        {
                            try
                            {
                                expenseFile.DeleteFile(expenseHandle.FileName);
                            }
                            catch
                            {
                                MessageBox.Show("File Access Error");
                            }
                            try
                            {
                                // Replaces the name's four-digit year with "0000" and creates an
                                // empty file, which BindRecentList skips through its year check;
                                // for example a name starting with a year becomes one starting
                                // with "0000".
                                expenseFile.CreateFile("0000" + expenseHandle.FileName.Substring(4, expenseHandle.FileName.Length - 4)).Dispose();
                            }
                            catch
                            {
                                MessageBox.Show("File Access Error");
                            }
                        }
                    }
                }
            }
  
            else
                MessageBox.Show("You must select a recent item to delete it.", "Select an expense", MessageBoxButton.OK);
        }

        private void DeleteFiles()
        {
            // Runs only when deleted is set and no clear-all happened; it deletes the files of the
            // listed recent expenses and recreates those still in the collection with their notes.
            if (deleted && !itemsCleared)
            {
                using (var expenseFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    expenseNotes.Clear();
                    // File names come from expensesCopy, which refers to the expenses list, so
                    // they cover every expense originally in the recent list, including any
                    // removed from the collection.
                    string[] filesToDelete = new string[expensesCopy.Count];
                    for (int i = 0; i < expensesCopy.Count; i++)
                    {
                        filesToDelete[i] = expensesCopy.ElementAt(i).FileName;
                    }
                    
                    // Each surviving recent expense is queued for saving and its non-empty file
                    // content kept as a note, keyed by file name; the dictionary was cleared above
                    // so keys start fresh.
                    if (expensesCollection.Count != 0)
                    {
                        foreach (Expense expense in expensesCollection)
                        {
                            expensesToSave.Add(expense);
                            if (expenseFile.FileExists(expense.FileName))
                            {
                                using (StreamReader readFile = new StreamReader(expenseFile.OpenFile(expense.FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read)))
                                {
                                    string expenseNote = readFile.ReadToEnd();
                                    if (expenseNote != "")
                                    {
                                        expenseNotes.Add(expense.FileName, expenseNote);
                                    }
                                }
                            }
                        }
                    }
                    // Older expenses beyond the first twenty are queued too, but their files are
                    // not in filesToDelete, so they still exist and the write loop leaves them
                    // alone.
                    if (greaterThanTwenty)
                    {
                        foreach (Expense expense in tempExpenses)
                        {
                            expensesToSave.Add(expense);
                            if (expenseFile.FileExists(expense.FileName))
                            {
                                using (StreamReader readFile = new StreamReader(expenseFile.OpenFile(expense.FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read)))
                                {
                                    string expenseNote = readFile.ReadToEnd();
                                    if (expenseNote != "")
                                    {
                                        expenseNotes.Add(expense.FileName, expenseNote);
                                    }
                                }
                            }
                        }
                    }
 
                    foreach (string expense in filesToDelete)
                    {
                        if (expenseFile.FileExists(expense))
                    {
                            try
                            {
                                expenseFile.DeleteFile(expense);
                            }
                            catch
                            {
                                MessageBox.Show("File Access Error");
                          }
                        }
                    }

                    if (expensesToSave.Count != 0)
                    {
                        // Flips the queue so files are recreated in the opposite order from the
                        // one they were collected in.
                        expensesToSave.Reverse();
                    }

                    for (int i = 0; i < expensesToSave.Count; i++)
                    {
                        string expenseFileName = expensesToSave[i].FileName;
                        try
                        {
                            // Only names deleted above are recreated; OpenOrCreate with write
                            // access makes the file, and its note, if one was kept, is written
                            // back as the content.
                            if (!expenseFile.FileExists(expenseFileName))
                            {
                                using (StreamWriter writeFile = new StreamWriter(expenseFile.OpenFile(expenseFileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write)))
                                {
                                    foreach (var expenseNote in expenseNotes)
                                    {
                                        if (expenseFileName == expenseNote.Key && expenseNote.Value != null)
                                        {
                                            writeFile.Write(expenseNote.Value);
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                            MessageBox.Show("File Access Error");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initialize the panorama data
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            ApplicationBar.IsVisible = true;
            object ssValue;
            // The segment setting is read before binding, since BindDailyList and BindMonthlyList
            // check it.
            if (phoneAppService.State.TryGetValue("DisplaySegments", out ssValue))
            {
                displaySegments = (Boolean)ssValue;
            }
            // Every collection and dictionary is cleared first because this handler runs again
            // each time the page loads, and the binders only add to them.
            expensesCollection.Clear();
            expenses.Clear();
            expensesCopy.Clear();
            tempExpenses.Clear();
            expensesToSave.Clear();
            dailyAmounts.Clear();
            monthlyAmounts.Clear();
            categoryColors.Clear();
            categoryTodaysAmounts.Clear();
            categoryYesterdaysAmounts.Clear();
            categoryMonthlyAmounts.Clear();
            categoryLastMonthAmounts.Clear();
            // Order matters: BindRecentList fills the dictionaries and sets the tag set that the
            // other three binders and CalculateSegmentGraph read.
            BindRecentList();
            BindDailyList();
            BindMonthlyList();
            BindCategoryList();
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, CancelEventArgs e)
        {
            OnBackKeyPress(e);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The app bar is hidden while leaving and shown again by the Loaded handler.
            ApplicationBar.IsVisible = false;
        }
    }
}
