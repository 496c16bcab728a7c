/*
 * Turns a list of expenses into eight chart slots: slots 0-6 are filled from the current tag set,
 * and slot 7, "Other", holds the amounts that match no tag. The tags come from the default set
 * unless a CustomTagSet is stored in the application state. Totals are formatted as currency with
 * the culture's symbol, or with the stored CurrencyMarker when OverrideCurrency is true. Each bar
 * length is the slot's share of the grand total scaled to maxLength, and the longest bar is
 * returned so the caller can rescale the bars.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using Microsoft.Phone.Shell;


namespace Expenser
{
    public class GraphValuesComputer
    {
        public ItemGraphBars ComputeCategories(List<Expense> expenses, int maxLength)
        {
          object customTagSet;
          bool override_exists = false;
          object currencyOverride;
          int maxLengthTemp = 0;
          TagSet currentTagSet = new TagSet();
          ItemGraphBars graphBars = new ItemGraphBars();
          PhoneApplicationService state = PhoneApplicationService.Current;
          System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.CurrentCulture;

          string currencyLocalisation;

          string[] titles = new string[8];
          double[] totals = new double[8];
          SolidColorBrush[] brushes = new SolidColorBrush[8];
          int[] lengths = new int[8];
          string[] displayTotals = new string[8];


          currentTagSet.SetTagsToDefault();
          currencyLocalisation = cultureInfo.NumberFormat.CurrencySymbol;

          // A custom set found in the phone application state replaces the default set entirely.
          if (state.State.TryGetValue("CustomTagSet", out customTagSet))
          {
            currentTagSet = (TagSet)customTagSet;
          }

          // The override applies only when the flag is stored as true; without the key the
          // culture's symbol stays. A stored value that is not a bool makes the cast throw.
          if (state.State.ContainsKey("OverrideCurrency")) { state.State.TryGetValue("OverrideCurrency", out currencyOverride); if ((bool)currencyOverride) { override_exists = true; } }


          if (override_exists)
          {
            object customCurrency;
            if (state.State.TryGetValue("CurrencyMarker", out customCurrency))
            {
              currencyLocalisation = (string)customCurrency;
            }
          }



          int i = 0;



          foreach (Expense expense in expenses)
          {
            // "Other" starts as the grand total, and each amount matched to a tag is subtracted
            // below, so only unmatched amounts remain. For expenses of 10 and 5 where only the 10
            // is tagged, "Other" ends at 5.
            totals[7] += expense.Amount;

          }


          titles[7] = "Other";
          brushes[7] = new SolidColorBrush(Colors.Gray);

          foreach (Tag tag in currentTagSet.CurrentTags)
          {
            // Slots fill from index 0 in CurrentTags order. Slots left unused keep a null title
            // and brush and a zero total.
            titles[i] = tag.Name;
            brushes[i] = tag.Brush;
            foreach (Expense expense in expenses)
            {
              // Names are matched by exact, case-sensitive string equality.
              if (expense.Name == tag.Name)
              {
                totals[i] += expense.Amount;
                totals[7] -= expense.Amount;
              }
            }
            i++;
          }



          // Because "Other" holds whatever the tags did not take, this equals the sum of all
          // expense amounts.
          double total = totals[0] + totals[1] + totals[2] + totals[3] + totals[4] + totals[5] + totals[6] + totals[7];

          for (int j = 0; j < 8; j++)
          {
            // Example: a slot holding 20 of a 100 total with maxLength 275 gets round(0.2 × 275 +
            // 1) = 56. A zero slot gets 1, and when the grand total is zero every slot gets 1.
            lengths[j] = (int)Math.Round((total == 0 ? 0 : totals[j] / total) * maxLength + 1); //we add one to prevent rounding to the zero - this gives a slight wastage of graph space, but ensures that the graph is representative
            if (lengths[j] > maxLengthTemp) { maxLengthTemp = lengths[j]; } //computes the maximum length we need
            if (!override_exists) { displayTotals[j] = totals[j].ToString("C", cultureInfo.NumberFormat); }

            else
            {
              // The culture's NumberFormat can be read-only, so a clone is changed instead; only
              // the currency symbol differs from the culture's format.
              System.Globalization.NumberFormatInfo numberFormatInfo = (System.Globalization.NumberFormatInfo)cultureInfo.NumberFormat.Clone();
              numberFormatInfo.CurrencySymbol = currencyLocalisation;
              displayTotals[j] = totals[j].ToString("C", numberFormatInfo);


            }

          }

          // maxBar is the longest length, which callers use to decide how far to stretch the bars.
          graphBars.maxBar = maxLengthTemp;
          graphBars.total = totals;
          graphBars.title = titles;
          graphBars.length = lengths;
          graphBars.fill = brushes;
          graphBars.displayTotals = displayTotals;


          return graphBars;
        }


    }
}
