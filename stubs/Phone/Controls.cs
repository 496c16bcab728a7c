// Stand-in for Silverlight for Windows Phone's controls, shapes and brushes (System.Windows.Controls,
// .Shapes, .Media): only the members that the app's code and XAML use, run on the stand-in phone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;
using PhoneStandIn;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public static class Colors
    {
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
    }

    public class Brush : DependencyObject { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
        public System.Windows.Media.Brush Fill { get; set; }
    }
}

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public class Control : FrameworkElement
    {
        public Control() { IsEnabled = true; }
        public bool IsEnabled { get; set; }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    public class Page : UserControl { }

    public class ScrollViewer : ContentControl { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; }
    }

    public class Image : FrameworkElement
    {
        public Uri Source { get; set; }
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal virtual void OnClick()
        {
            if (Click != null) Click(this, new RoutedEventArgs());
        }
    }

    public class Button : ButtonBase { }

    namespace Primitives
    {
        /// <summary>Raises Checked or Unchecked whenever IsChecked changes, from a tap or from code.</summary>
        public class ToggleButton : ButtonBase
        {
            private bool? isChecked = false;

            public bool? IsChecked
            {
                get { return isChecked; }
                set
                {
                    if (isChecked == value) return;
                    isChecked = value;
                    OnToggled();
                    // Setting IsChecked to null raises Unchecked here, whereas Silverlight's
                    // ToggleButton raises Indeterminate for null.
                    RoutedEventHandler handler = isChecked == true ? Checked : Unchecked;
                    if (handler != null) handler(this, new RoutedEventArgs());
                }
            }

            public event RoutedEventHandler Checked;
            public event RoutedEventHandler Unchecked;

            internal virtual void OnToggled() { }

            internal override void OnClick()
            {
                IsChecked = isChecked != true;
                base.OnClick();
            }
        }
    }

    public class CheckBox : Primitives.ToggleButton { }

    /// <summary>Checking one radio button unchecks the others of its GroupName in the same page.</summary>
    public class RadioButton : Primitives.ToggleButton
    {
        public string GroupName { get; set; }

        internal override void OnToggled()
        {
            if (IsChecked != true) return;
            FrameworkElement root = this;
            while (root.Parent != null) root = root.Parent;
            foreach (RadioButton other in Tree.Descendants(root).OfType<RadioButton>())
            {
                // Grouping is by GroupName across the whole page only. Radio buttons with no
                // GroupName all form one group here. In Silverlight, such buttons are grouped by
                // their parent panel instead.
                if (other != this && other.GroupName == GroupName) other.IsChecked = false;
            }
        }

        internal override void OnClick()
        {
            // Tapping an already checked radio button raises no Click in this stub, while
            // Silverlight's RadioButton still raises Click and just keeps it checked.
            if (IsChecked != true) base.OnClick();
        }
    }

    public class Panel : FrameworkElement
    {
        private List<UIElement> children = new List<UIElement>();
        public List<UIElement> Children { get { return children; } }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Grid : Panel { }

    public class Canvas : Panel { }

    /// <summary>Markup kept to be built once per item, with the item as its data context.</summary>
    public class DataTemplate : DependencyObject
    {
        internal XElement Markup { get; set; }
        internal object Owner { get; set; }

        internal UIElement LoadContent(object item)
        {
            return (UIElement)XamlLoader.Build(Markup.Elements().First(), Owner, item);
        }
    }

    public class ItemsControl : Control
    {
        private List<object> items = new List<object>();
        private IEnumerable itemsSource;

        public List<object> Items { get { return items; } }
        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                OnItemsSourceChanged();
            }
        }

        internal IList<object> Shown
        {
            get { return itemsSource != null ? itemsSource.Cast<object>().ToList() : items; }
        }

        internal virtual void OnItemsSourceChanged() { }
    }

    namespace Primitives
    {
        /// <summary>
        /// The selection is an item: removing it from the items clears it. A selector that always
        /// has a selection (a pivot, a picker) falls back to its first item.
        /// </summary>
        public class Selector : ItemsControl
        {
            private object selected;

            internal bool SelectsFirst { get; set; }

            /// <summary>
            /// No SelectionChanged event exists or is raised here when SelectedItem or
            /// SelectedIndex changes, unlike Silverlight's Selector.
            /// </summary>
            public object SelectedItem
            {
                get
                {
                    IList<object> shown = Shown;
                    return shown.Contains(selected) ? selected : SelectsFirst && shown.Count > 0 ? shown[0] : null;
                }
                set { selected = value; }
            }

            public int SelectedIndex
            {
                get { return Shown.IndexOf(SelectedItem); }
                set
                {
                    IList<object> shown = Shown;
                    selected = value >= 0 && value < shown.Count ? shown[value] : null;
                }
            }

            internal override void OnItemsSourceChanged()
            {
                selected = null;
            }
        }
    }

    public class ListBox : Primitives.Selector { }
}
