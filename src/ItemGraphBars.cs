/*
 * Plain data holder for graph bars: arrays of titles, totals, brushes, lengths and display totals,
 * plus a single maxBar integer, with no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Expenser
{
    public class ItemGraphBars
    {
        public string[] title { get; set; }
        public double[] total { get; set; }
        public SolidColorBrush[] fill { get; set; }
        public int[] length { get; set; }
        public string[] displayTotals { get; set; }
        public int maxBar { get; set; }
    }
}
