using System;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Linq;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;

namespace ExpenserTaskAgent
{
    /// <summary>
    /// The "ExpenserTaskAgent" periodic task that MainPage and Settings register while the daily reset
    /// is on: it keeps the live tile showing today's spending while the app is not running.
    /// </summary>
    public class ScheduledAgent : ScheduledTaskAgent
    {
        /// <summary>
        /// The saved DailySpending counts only when the app was last closed today; LastClosed is the
        /// year, month and day run together without zero padding, as App.SaveState writes it.
        /// </summary>
        protected override void OnInvoke(ScheduledTask task)
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            string today = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString();
            string lastClosed;
            double dailySpending = 0;
            if (settings.TryGetValue<string>("LastClosed", out lastClosed) && lastClosed == today)
            {
                settings.TryGetValue<double>("DailySpending", out dailySpending);
            }

            // Formatted as MainPage formats the total: the culture's currency unless overridden.
            NumberFormatInfo finalCultureInfo = CultureInfo.CurrentCulture.NumberFormat;
            bool overrideCurrency;
            string currencyMarker;
            if (settings.TryGetValue<bool>("OverrideCurrency", out overrideCurrency) && overrideCurrency
                && settings.TryGetValue<string>("CurrencyMarker", out currencyMarker))
            {
                finalCultureInfo = (NumberFormatInfo)finalCultureInfo.Clone();
                finalCultureInfo.CurrencySymbol = currencyMarker;
            }

            StandardTileData tileData = new StandardTileData();
            tileData.BackContent = dailySpending.ToString("C", finalCultureInfo) + " today";
            ShellTile.ActiveTiles.First().Update(tileData);

            NotifyComplete();
        }
    }
}
