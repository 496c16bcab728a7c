/*
 * Carries one total's preformatted date, amount, category name and brush for display, with no
 * logic.
 */
using System.Windows.Media;

namespace Expenser
{
    public class AggregateTotal
    {
        public string DisplayDate { get; set; }
        public string DisplayAmount { get; set; }
        public string CategoryName { get; set; }
        public SolidColorBrush CategoryBrush { get; set; }
        public AggregateTotal()
        {   
        }
    }
}
