/*
 * Turns a list of file names into Expense objects by reading values from fixed character positions
 * in each name: date and time, amount, a currency code, a tag name and a brush name. The first
 * list entry is dropped as a header. The file's own text, read from isolated storage, becomes the
 * expense note. Optional tag, day and month filters clear a flag so that a fully parsed entry is
 * left out of the result. The brush comes from the built-in color tags, and a same-named tag in
 * the custom tag set kept in application state under "CustomTagSet" can override it.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Media;
using Microsoft.Phone.Shell;
using System.Globalization;

namespace Expenser
{
    public class FilenameParser
    {
        /// <summary>
        /// The filters are independent, so an entry must pass every enabled one. dayToSort is
        /// matched against two-digit day, two-digit month and four-digit year joined together, so
        /// 25 March 2014 must be "25032014"; monthToSort for that entry is "032014".
        /// </summary>
        public List<Expense> Parse(String[] fileList, bool tagSort, string tagToSort, bool daySort, string dayToSort, bool monthSort, string monthToSort)
        {
            List<Expense> expenseList = new List<Expense>();

            var currentCulture = System.Globalization.CultureInfo.CurrentCulture;

            //Check for a custom tagset in state
            object obj;
            PhoneApplicationService phoneAppService = PhoneApplicationService.Current;
          
            //Default tags
            TagSet tagSet = new TagSet();

            //Remove first element containing the header
            fileList = fileList.Skip(1).ToArray<string>();

            // The store stays open for the whole loop because each note is read from it, and the
            // finally block disposes it even when parsing throws.
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();

            try
            {
                // A stored tag set replaces the default one for the whole run; the cast throws if
                // the state value is of another type.
                if (phoneAppService.State.TryGetValue("CustomTagSet", out obj))
                {
                    tagSet = (TagSet)obj;
                }

                foreach (String file in fileList)
                {
                    // Set to 1 when the amount field uses all eight characters and to 0 when it
                    // uses seven, shifting the positions of every later field by one.
                    int cOffset = 1;
                    String text = file;
                    String note = " ";
                    var charsToTrim = new char[] {'-'};
                    double amount = 0;
                    SolidColorBrush colorBrush = new SolidColorBrush();

                    TagSet specialTags = new TagSet();
                    bool printThis = true;

                    // Set date time
                    string year = text.Substring(0, 4);
                    // Fixed layout: year at 0–3, month at 5–6, day at 8–9, hour at 11–12, minute
                    // at 14–15, second at 17–18 and the amount field at 20–27.
                    string month = text.Substring(5, 2);
                    string day = text.Substring(8, 2);

                    // A name whose year is "0000" yields no expense at all, because everything
                    // below, including the add, sits inside this block.
                    if (!(year=="0000")) //edge case appearing with old screenshots
                    {
                        string hour = text.Substring(11, 2);
                        string minute = text.Substring(14, 2);
                        string second = text.Substring(17, 2);

                        // int.Parse and the DateTime constructor throw on bad values; nothing
                        // inside the loop catches them, so one malformed name ends the whole call
                        // after the store is disposed.
                        DateTime dateTime = new DateTime(int.Parse(year), int.Parse(month), int.Parse(day), int.Parse(hour), int.Parse(minute), int.Parse(second));

                        //Check for day or month sort
                        if (daySort)
                        {
                            if ((day + month + dateTime.Year) != dayToSort)
                            {
                                printThis = false;
                            }
                        }
                        if (monthSort)
                        {
                            if ((month + dateTime.Year) != monthToSort)
                            {
                                printThis = false;
                            }
                        }

                        // Set amount
                        string amountString = text.Substring(20, 8);
                        // For "---12.50" the eighth character is '0', so all eight are kept,
                        // cOffset stays 1 and trimming the '-' padding leaves "12.50"; any other
                        // last character drops it and sets cOffset to 0.
                        char lastPlace = amountString.ElementAt(7);
                        if (lastPlace.ToString()!="0")
                        {
                            cOffset = 0;
                            // If the amount used only seven characters, we need to knock off a number
                            amountString = amountString.Substring(0, 7);
                        }  
                        amountString = amountString.TrimStart(charsToTrim);
                        try
                        {
                            // If parsing fails the amount stays 0, while the unparsed text is
                            // still shown as the display amount.
                            amount = Math.Round(Double.Parse(amountString), 2);
                        }
                        catch
                        {
                        }


                        // Set currency symbol
                        String currencySymbol = text.Substring(28 + cOffset, 1);
                        // The currency code sits at 28 + cOffset, with the tag name at 32 +
                        // cOffset. Code "0" takes the current culture's currency symbol, and an
                        // unknown code leaves the amount without any symbol.
                        switch (currencySymbol)
                        {
                            case "0":
                                amountString = currentCulture.NumberFormat.CurrencySymbol + amountString;
                                break;
                            case "1":
                                amountString = "$" + amountString;
                                break;
                            case "2":
                                amountString = "€" + amountString;
                                break;
                            case "3":
                                amountString = "£" + amountString;
                                break;
                            case "4":
                                amountString = "¥" + amountString;
                                break;
                            default:
                                break;
                        }

                        //Set name
                        String tagName = text.Substring(32 + cOffset, 15).TrimStart(charsToTrim); // Account for the '-' padding

                        //Set brush's name
                        String brushName = text.Substring(48 + cOffset, text.Length - 52);

                        //Test for tag sort.
                        if (tagSort && tagName != tagToSort)
                        {
                            printThis = false;
                        }


                        String day_of_week = dateTime.ToString("dddd");
                        // A day-first culture gives "Tuesday, 25/3", and any other gives "Tuesday,
                        // 3/25"; the weekday name itself comes from the current culture.
                        if (currentCulture.DateTimeFormat.MonthDayPattern.StartsWith("d"))
                        {
                            //The culture puts the day first
                            day_of_week = day_of_week + ", " + dateTime.Day + "/" + dateTime.Month;
                        }
                        else 
                        {
                            day_of_week = day_of_week+ ", " + dateTime.Month + "/" + dateTime.Day;
                        }

                        specialTags.SetColorTags();

                        Tag[] specialTagArray = specialTags.CurrentTags;
                        int specialLength = specialTagArray.Length;
                        for (int i = 0; i < specialLength; i++)
                        {
                            Tag t = specialTagArray[i];
                            if(t.BrushName == brushName  && t.Name == tagName)
                            colorBrush = t.Brush;
                            else
                            {
                                colorBrush = new SolidColorBrush(Colors.Gray);
                            };
                        }

                        // A tag whose name matches in the custom or default set replaces the brush
                        // chosen above; if several share the name, the last one wins.
                        Tag[] globalTagSet = tagSet.CurrentTags;
                        int CustomLength = globalTagSet.Length;
                        for (int i = 0; i < CustomLength; i++)
                        {
                            Tag t = globalTagSet[i];
                            if (t.Name == tagName)
                            {
                                // Apply the custom brush.
                                colorBrush = t.Brush;
                            }
                        }

                        // Load the text document content for this expense.
                        try
                        {
                            // The note is read from the file named by the full list entry; any
                            // failure leaves the note as a single space.
                            using (var isoStream = store.OpenFile(file, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                            using (var reader = new System.IO.StreamReader(isoStream))
                            {
                                note = reader.ReadToEnd();
                            }
                        }
                        catch {
                            
                        }

                        // Entries rejected by a filter are still fully parsed and read; they are
                        // only left out here.
                        if (printThis)
                        {
                        expenseList.Add(new Expense()
                        {
                            Amount = amount,
                            Name = tagName,
                            DisplayAmount = amountString,
                            Fill = colorBrush,
                            DisplayDate = day_of_week + " @ " + dateTime.ToShortTimeString(),
                            EntryDateTime = dateTime,
                            FileName = text,
                            Note = note,
                            DateOnly = day_of_week,
                            TimeOnly = dateTime.ToShortTimeString()
                        });
                        } // END printThis
                    }
                }
            }            
            finally
            {
                if (store != null)
                {
                    store.Dispose();
                }
            }

            // Expenses come back in the order of the input list, minus the header, the "0000"
            // entries and the filtered ones.
            return expenseList;
        }

    }
}
