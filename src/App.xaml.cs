using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;
using System.Globalization;
using WindowsPhoneRecipes;

namespace Expenser
{
    public partial class App : Application
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
            }

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Hooks the non-linear navigation service to the root frame once it has been created.
            NonLinearNavigationService.Instance.Initialize(RootFrame);
        }


        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Launching and activation both rebuild the session state from saved settings, since
            // SaveState clears it.
            LoadState();
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            LoadState();
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            SaveState();
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            SaveState();
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        /// <summary>
        /// Copies the session values into isolated storage settings; every key read here must
        /// already be in State, which LoadState guarantees by always writing defaults.
        /// </summary>
        private void SaveState()
        {
            PhoneApplicationService service = PhoneApplicationService.Current;
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

            //Store the date this is closed
            string currDate;
            // The month and day have no zero padding, so values such as 2011 + 1 + 11 and 2011 +
            // 11 + 1 both give "2011111".
            currDate = (DateTime.Now.Year).ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString();
            settings["LastClosed"] = currDate; //Use to get the date the app was last open in case the user is closing during reset time.
  
            //Store misc. data that is not contained within CurrentExpense
            settings["DailySpending"] = service.State["DailySpending"];
            settings["CurrencyMarker"] = service.State["CurrencyMarker"];
            settings["OverrideCurrency"] = service.State["OverrideCurrency"];
            settings["ResetTime"] = service.State["ResetTime"];
            settings["LastReset"] = service.State["LastReset"];
            settings["DisplaySegments"] = service.State["DisplaySegments"];
            settings["ExpenseEditFilename"] = service.State["ExpenseEditFilename"];

            // Tags are stored as separate name and brush-id entries, and "CustomTagSet" is saved
            // as a marker that LoadState checks to know they exist.
            if (service.State.ContainsKey("CustomTagSet"))
            {
                TagSet tagSet = (TagSet)service.State["CustomTagSet"];
                DisaggregateTags(tagSet, settings);
                settings["CustomTagSet"] = true;
            }
           
            settings.Save();
            // Cleared after saving, so the next Launching or Activated event must repopulate every
            // key.
            service.State.Clear(); //don't want to waste resources keeping session spending in memory when App is closed. 
        }

        /// <summary>
        /// Every key gets a value, so pages and SaveState can index State directly. Session
        /// spending and the main display always restart at zero.
        /// </summary>
        private void LoadState()
        {
            PhoneApplicationService service = PhoneApplicationService.Current;
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

            CultureInfo currentCulture = System.Globalization.CultureInfo.CurrentCulture;

            double dailySpending = 0;
            double sessionSpending = 0;
            string currencyMarker;
            bool overrideCurrency, resetTime = false, displaySegments;
            DateTime lastReset;
            string filename;

            if (settings.TryGetValue<double>("DailySpending", out dailySpending))
            {
                service.State["DailySpending"] = dailySpending;
            }
            else
            {
                service.State["DailySpending"] = dailySpending;
            }
            if (settings.TryGetValue<bool>("OverrideCurrency", out overrideCurrency))
            {
                service.State["OverrideCurrency"] = overrideCurrency;
            }
            else
            {
                service.State["OverrideCurrency"] = false;
            }
            if (settings.TryGetValue<string>("CurrencyMarker", out currencyMarker))
            {
                service.State["CurrencyMarker"] = currencyMarker;
            }
            else
            {
                service.State["CurrencyMarker"] = currentCulture.NumberFormat.CurrencySymbol;
            }
            if (settings.TryGetValue<bool>("ResetTime", out resetTime))
            {
                service.State["ResetTime"] = resetTime;
            }
            else
            {
                service.State["ResetTime"] = false;
            }
            if (settings.TryGetValue<bool>("DisplaySegments", out displaySegments))
            {
                service.State["DisplaySegments"] = displaySegments;
            }
            else
            {
                service.State["DisplaySegments"] = true;
            }
            if (settings.TryGetValue<DateTime>("LastReset", out lastReset))
            {
                service.State["LastReset"] = lastReset;
            }
            else
            {
                service.State["LastReset"] = DateTime.Now;
            }
            service.State["SessionSpending"] = sessionSpending;
            service.State["MainDisplayString"] = "0";
            if (settings.TryGetValue<string>("ExpenseEditFilename", out filename))
            {
                service.State["ExpenseEditFilename"] = filename;
            }
            else
            {
                // Default record name laid out in the fixed-offset file-name format that
                // EditExpense parses.
                service.State["ExpenseEditFilename"] = "2011_01_01_05_59_00_0000000_0_General_Blue.txt";
            }

            TagSet customTagSet = new TagSet();
            TagSet defaultTagsSet = new TagSet();
            // Only the presence of the marker key is checked; the Cat0-6 name keys it implies are
            // then read without checks.
            if (settings.Contains("CustomTagSet"))
            {
                service.State["CustomTagSet"] = AggregateTags(settings, customTagSet);
            }
            else
            {
                defaultTagsSet.SetTagsToDefault();
                service.State["CustomTagSet"] = defaultTagsSet;
            }
        }

        /// <summary>
        /// Needs at least seven tags in the set; the indices are fixed.
        /// </summary>
        void DisaggregateTags(TagSet set, IsolatedStorageSettings isolatedSettings)
        {
            isolatedSettings["Cat0Name"] = set.CurrentTags[0].Name;
            isolatedSettings["Cat1Name"] = set.CurrentTags[1].Name;
            isolatedSettings["Cat2Name"] = set.CurrentTags[2].Name;
            isolatedSettings["Cat3Name"] = set.CurrentTags[3].Name;
            isolatedSettings["Cat4Name"] = set.CurrentTags[4].Name;
            isolatedSettings["Cat5Name"] = set.CurrentTags[5].Name;
            isolatedSettings["Cat6Name"] = set.CurrentTags[6].Name;
            isolatedSettings["Cat0BrushID"] = set.CurrentTags[0].BrushId;
            isolatedSettings["Cat1BrushID"] = set.CurrentTags[1].BrushId;
            isolatedSettings["Cat2BrushID"] = set.CurrentTags[2].BrushId;
            isolatedSettings["Cat3BrushID"] = set.CurrentTags[3].BrushId;
            isolatedSettings["Cat4BrushID"] = set.CurrentTags[4].BrushId;
            isolatedSettings["Cat5BrushID"] = set.CurrentTags[5].BrushId;
            isolatedSettings["Cat6BrushID"] = set.CurrentTags[6].BrushId;
        }

        /// <summary>
        /// Starts from the defaults so that a tag whose brush id is missing or matches no entry in
        /// the nine-colour palette keeps its default brush.
        /// </summary>
        TagSet AggregateTags(IsolatedStorageSettings isolatedSettings, TagSet tagset)
        {
            tagset.SetTagsToDefault();
            tagset.CurrentTags[0].Name = isolatedSettings["Cat0Name"].ToString();
            tagset.CurrentTags[1].Name = isolatedSettings["Cat1Name"].ToString();
            tagset.CurrentTags[2].Name = isolatedSettings["Cat2Name"].ToString();
            tagset.CurrentTags[3].Name = isolatedSettings["Cat3Name"].ToString();
            tagset.CurrentTags[4].Name = isolatedSettings["Cat4Name"].ToString();
            tagset.CurrentTags[5].Name = isolatedSettings["Cat5Name"].ToString();
            tagset.CurrentTags[6].Name = isolatedSettings["Cat6Name"].ToString();

            TagSet colorTagset = new TagSet();
            colorTagset.SetColorTags();
            string brushIdKey = "";

            for (int i = 0; i < 7; i++)
            {
                brushIdKey = "Cat" + i.ToString() +"BrushID";
                if (isolatedSettings.Contains(brushIdKey))
                {
                    for (int j = 0; j < 9; j++)
                    {
                        if (colorTagset.CurrentTags[j].BrushId == (int)isolatedSettings[brushIdKey])
                        {
                            tagset.CurrentTags[i].Brush = colorTagset.CurrentTags[j].Brush;
                            tagset.CurrentTags[i].BrushName = colorTagset.CurrentTags[j].BrushName;
                            tagset.CurrentTags[i].Index = i;
                            tagset.CurrentTags[i].BrushId = (int)isolatedSettings[brushIdKey];
                        }
                    }
                }
            }
            return tagset;
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
