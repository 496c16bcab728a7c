/*
 * Builds the arrays of Tag objects that pages bind to. The choices are a fixed seven-tag default
 * set, a nine-entry colour-only set, or a set read from PhoneApplicationService.State. Each
 * builder replaces CurrentTags with a new array and draws on the shared brush fields.
 * LoadCustomTags also writes the loaded array back to State under another key.
 */
using System.Windows;
using Microsoft.Phone.Shell;
using System.Windows.Media;

namespace Expenser
{
    public class TagSet
    {
        private PhoneApplicationService phoneAppService = PhoneApplicationService.Current;

        //  frequently used accented brushes
        public SolidColorBrush accentBlue = new SolidColorBrush(Color.FromArgb(255, 27, 161, 226));
        public SolidColorBrush accentOrange = new SolidColorBrush(Color.FromArgb(255, 240, 150, 9));
        public SolidColorBrush accentRed = new SolidColorBrush(Color.FromArgb(255, 229, 20, 0));
        public SolidColorBrush accentGreen = new SolidColorBrush(Color.FromArgb(255, 51, 153, 51));
        public SolidColorBrush accentMagenta = new SolidColorBrush(Color.FromArgb(255, 255, 0, 151));
        public SolidColorBrush accentPurple = new SolidColorBrush(Color.FromArgb(255, 162, 0, 255));
        public SolidColorBrush accentBrown = new SolidColorBrush(Color.FromArgb(255, 160, 80, 0));

        //  Other Metro colors
        public SolidColorBrush accentLime = new SolidColorBrush(Color.FromArgb(255, 140, 191, 38));
        public SolidColorBrush accentTeal = new SolidColorBrush(Color.FromArgb(255, 0, 171, 169));
        public SolidColorBrush accentPink = new SolidColorBrush(Color.FromArgb(255, 230, 113, 184));

        public SolidColorBrush nonStandardYellow = new SolidColorBrush(Colors.Yellow);
        public SolidColorBrush nonStandardWhite = new SolidColorBrush(Colors.White);

        /// <summary>
        /// Starts as seven empty slots and holds Tag objects only after one of the methods below
        /// replaces it.
        /// </summary>
        public Tag[] CurrentTags = new Tag[7];

        /// <summary>
        /// Each default tag's Index and BrushId match its array position 0 to 6, and both budgets
        /// start at 0.001 rather than 0.
        /// </summary>
        public void SetTagsToDefault()
        {
            CurrentTags = new Tag[]
            {
                //  Default tags
                new Tag {Name = "General", Brush = accentBlue, BrushName = "Blue", BrushId = 0, Index = 0, DayBudget = 0.001, MonthBudget = 0.001},
                new Tag {Name = "Work", Brush = accentOrange, BrushName = "Mango", BrushId = 1, Index = 1, DayBudget = 0.001, MonthBudget = 0.001},
                new Tag {Name = "Food", Brush = accentRed, BrushName = "Red", BrushId = 2, Index = 2, DayBudget = 0.001, MonthBudget = 0.001},
                new Tag {Name = "Transportation", Brush = accentGreen, BrushName = "Green", BrushId = 3, Index = 3, DayBudget = 0.001, MonthBudget = 0.001},
                new Tag {Name = "Entertainment", Brush = accentMagenta, BrushName = "Magenta", BrushId = 4, Index = 4, DayBudget = 0.001, MonthBudget = 0.001},
                new Tag {Name = "Personal", Brush = accentPurple, BrushName = "Purple", BrushId = 5, Index = 5, DayBudget = 0.001, MonthBudget = 0.001},
                new Tag {Name = "Miscellaneous", Brush = accentBrown, BrushName = "Brown", BrushId = 6, Index = 6, DayBudget = 0.001, MonthBudget = 0.001}
            };
        }

        /// <summary>
        /// Colour tags carry only brush data, with Name, Index and budgets left at Tag's defaults;
        /// teal and lime extend the default seven colours to nine entries with BrushId 0 to 8.
        /// </summary>
        public void SetColorTags()
        {
            //  Create color tags
            CurrentTags = new Tag[]
            {
                new Tag {Brush = accentBlue, BrushName = "Blue", BrushId = 0},
                new Tag {Brush = accentOrange, BrushName = "Mango", BrushId = 1},
                new Tag {Brush = accentRed, BrushName = "Red", BrushId = 2},
                new Tag {Brush = accentGreen, BrushName = "Green", BrushId = 3},
                new Tag {Brush = accentMagenta, BrushName = "Magenta", BrushId = 4},
                new Tag {Brush = accentPurple, BrushName = "Purple", BrushId = 5},
                new Tag {Brush = accentBrown, BrushName = "Brown", BrushId = 6},
                new Tag {Brush = accentTeal, BrushName = "Teal", BrushId = 7},
                new Tag {Brush = accentLime, BrushName = "Lime", BrushId = 8}
            };
        }

        /// <summary>
        /// Reads the array stored under CustomTags and stores it again under CurrentTags; a missing
        /// CustomTags key throws KeyNotFoundException, and a value that isn't a Tag[] makes the
        /// cast throw.
        /// </summary>
        public void LoadCustomTags()
        {
            //  Load custom tags
            CurrentTags = (Tag[])phoneAppService.State["CustomTags"];
            phoneAppService.State["CurrentTags"] = CurrentTags;
        }
    }
}
