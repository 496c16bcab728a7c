/*
 * Describes one expense category: its name, the brush with its name and id used to draw it, an
 * index, and daily and monthly budgets. Expense derives from it, so every expense also carries
 * these fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;



namespace Expenser
{
    public class Tag
    {
        /// <summary>
        /// GraphValuesComputer matches expenses to categories by comparing this value with exact
        /// string equality.
        /// </summary>
        public string Name { 
            get; 
            set; 
        }
        
        public SolidColorBrush Brush {
            get;
            set;
        }

        public string BrushName
        {
            get;
            set;
        }

        public int BrushId {
            get;
            set;
        }
        
        public int Index {
            get;
            set;
        }
        
        public double DayBudget {
            get;
            set;
        }
        
        public double MonthBudget {
            get;
            set;
        }

    }
}
