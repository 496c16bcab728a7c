/*
 * Extends Tag with one recorded expense: its amount, timestamp, currency id, several preformatted
 * display strings, a note, a fill brush and the name of the isolated-storage file behind it.
 * GraphValuesComputer compares the inherited Name with tag names to decide which category each
 * amount belongs to.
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
    public class Expense : Tag
    {
        public double Amount {
            get;
            set;
        }
        
        public DateTime EntryDateTime {
            get; 
            set; 
        }

        public int CurrencyID {
            get;
            set;
        }
        public string DisplayDate {
            get;
            set;
        }

        public string DateOnly {
            get; 
            set; 
        }

        public string TimeOnly {
            get; 
            set; 
        } 
        
        public string DisplayAmount {
            get;
            set;
        }

        public string Note {
            get; 
            set; 
        }

        public SolidColorBrush Fill {
            get;
            set;
        }
        
        public string FileName {
            get;
            set;
        }


    }
}
