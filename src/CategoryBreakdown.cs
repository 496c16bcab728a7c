/*
 * Holds the display data for one category: its name, four period totals already formatted as
 * strings, and the brush used to draw it. It has no logic, so whatever creates it must fill in the
 * text values.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;



namespace Expenser
{
    public class CategoryBreakdown
    {
        public string CategoryName {
            get;
            set;
        }

        public string TodaysTotal {
            get;
            set;
        }

        public string YesterdaysTotal {
            get;
            set;
        }

        public string MonthlyTotal {
            get;
            set;
        }

        public string LastMonthTotal {
            get;
            set;
        }

        public SolidColorBrush CategoryBrush {
            get;
            set;
        }
    }
}
