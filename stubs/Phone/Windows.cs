// Stand-in for Silverlight for Windows Phone's System.Windows core (elements, application, resources,
// message box): only the members that the app's code and XAML use, run on the stand-in phone.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Interop;
using PhoneStandIn;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public class RoutedEventArgs : EventArgs { }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class DependencyObject { }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        public event RoutedEventHandler GotFocus;

        internal void RaiseGotFocus()
        {
            if (GotFocus != null) GotFocus(this, new RoutedEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> Names = new Dictionary<string, object>();
        private ResourceDictionary resources = new ResourceDictionary();

        public FrameworkElement()
        {
            Width = double.NaN;
        }

        public string Name { get; set; }
        public object DataContext { get; set; }
        public double Width { get; set; }
        public FrameworkElement Parent { get; internal set; }
        public ResourceDictionary Resources { get { return resources; } }

        public event RoutedEventHandler Loaded;

        /// <summary>Looks the name up in the namescope of the markup that built this element.</summary>
        public object FindName(string name)
        {
            object found;
            for (FrameworkElement e = this; e != null; e = e.Parent)
            {
                if (e.Names.TryGetValue(name, out found)) return found;
            }
            return null;
        }

        internal void RaiseLoaded()
        {
            if (Loaded != null) Loaded(this, new RoutedEventArgs());
        }
    }

    /// <summary>Resources by key; a key that misses falls back to the phone theme, as on the phone.</summary>
    public class ResourceDictionary
    {
        private Dictionary<object, object> entries = new Dictionary<object, object>();

        public object this[object key]
        {
            get
            {
                object value;
                return entries.TryGetValue(key, out value) ? value : Theme.Lookup(key as string);
            }
            set { entries[key] = value; }
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex) { ExceptionObject = ex; }
        public Exception ExceptionObject { get; private set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        private SilverlightHost host = new SilverlightHost();
        private ResourceDictionary resources = new ResourceDictionary();
        private List<object> lifetimeObjects = new List<object>();

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; internal set; }
        public SilverlightHost Host { get { return host; } }
        public ResourceDictionary Resources { get { return resources; } }
        public UIElement RootVisual { get; set; }
        public List<object> ApplicationLifetimeObjects { get { return lifetimeObjects; } }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Builds the component from the markup that the uri names ("/Assembly;component/Path.xaml").</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        /// <summary>True when a handler marked the exception handled.</summary>
        internal bool RaiseUnhandledException(Exception ex)
        {
            var e = new ApplicationUnhandledExceptionEventArgs(ex);
            if (UnhandledException != null) UnhandledException(this, e);
            return e.Handled;
        }
    }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2 }

    /// <summary>Reports each message to the device and returns the device's answer.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return Device.ShowMessage(messageBoxText, caption, button);
        }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
    }
}

namespace System.Windows.Interop
{
    public class Settings
    {
        /// <summary>
        /// Setting this has no effect in this stub, while on the phone it draws the frame rate
        /// counters over the screen.
        /// </summary>
        public bool EnableFrameRateCounter { get; set; }
    }

    public class SilverlightHost
    {
        private Settings settings = new Settings();
        public Settings Settings { get { return settings; } }
    }
}

// Namespaces that the app's files import without using a type from them.
namespace System.Windows.Ink { public class Stroke { } }
namespace System.Windows.Media.Animation { public class Storyboard { } }
namespace System.Windows.Documents { public class Run { } }
