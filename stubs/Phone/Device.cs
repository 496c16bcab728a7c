// The stand-in phone itself (not part of any SDK): launches the app as a new process would, carries out
// the user's actions (taps, picks, typing, pickers, message box answers, the back key, Start and
// resume, the background agent), and prints what the screen shows. The console in stubs/Emulator and
// the tests drive it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;

namespace PhoneStandIn
{
    /// <summary>The phone theme's resources; a light theme when Light is set.</summary>
    public static class Theme
    {
        public static bool Light { get; set; }

        internal static object Lookup(string key)
        {
            string color;
            switch (key == null ? "" : key.Replace("Brush", "Color"))
            {
                case "PhoneBackgroundColor": color = Light ? "#FFFFFFFF" : "#FF000000"; break;
                case "PhoneChromeColor": color = Light ? "#FFDDDDDD" : "#FF1F1F1F"; break;
                // Only the background and chrome brushes and colors resolve; any other key gives
                // null. The phone's theme also defines many more resources, such as
                // PhoneForegroundBrush and PhoneAccentBrush.
                default: return null;
            }
            Color value = XamlLoader.ParseColor(color);
            return key.EndsWith("Brush", StringComparison.Ordinal) ? (object)new SolidColorBrush(value) : value;
        }
    }

    internal static class Tree
    {
        internal static IEnumerable<object> Children(object element)
        {
            if (element is Panel) return ((Panel)element).Children;
            if (element is ItemsControl) return ((ItemsControl)element).Items;
            if (element is ContentControl && ((ContentControl)element).Content is UIElement) return new[] { ((ContentControl)element).Content };
            if (element is UserControl && ((UserControl)element).Content != null) return new object[] { ((UserControl)element).Content };
            return new object[0];
        }

        internal static IEnumerable<object> Descendants(object element)
        {
            foreach (object child in Children(element))
            {
                yield return child;
                foreach (object inner in Descendants(child)) yield return inner;
            }
        }
    }

    public static class Device
    {
        private static List<string> reports = new List<string>();
        private static MessageBoxResult nextAnswer = MessageBoxResult.OK;
        private static Assembly app;
        private static XElement manifest;

        public static bool Running { get; private set; }
        public static bool InForeground { get; private set; }

        private static PhoneApplicationFrame Frame
        {
            get { return (PhoneApplicationFrame)Application.Current.GetType().GetProperty("RootFrame").GetValue(Application.Current); }
        }
        private static PhoneApplicationPage Page { get { return Frame.CurrentPage; } }

        /// <summary>A new app process: fresh statics, the isolated store kept; Launching, then the start page.</summary>
        public static void Launch(Assembly appAssembly)
        {
            if (Running) throw new ActionException("The app is already running");
            app = appAssembly;
            using (var stream = app.GetManifestResourceStream("WMAppManifest.xml")) manifest = XDocument.Load(stream).Root;
            Application.Current = null;
            PhoneApplicationService.Current = null;
            System.IO.IsolatedStorage.IsolatedStorageSettings.Reset();
            Running = true;
            InForeground = true;
            Run(() =>
            {
                XElement start = manifest.Descendants("DefaultTask").First();
                Activator.CreateInstance(app.GetTypes().First(t => typeof(Application).IsAssignableFrom(t)));
                PhoneApplicationService.Current.RaiseLaunching();
                Frame.Navigate(new Uri("/" + (string)start.Attribute("NavigationPage"), UriKind.Relative));
            });
        }

        /// <summary>A new phone: the app's isolated store emptied, no scheduled actions, a blank tile.</summary>
        public static void Wipe()
        {
            using (var store = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (string file in store.GetFileNames()) store.DeleteFile(file);
            }
            ScheduledActionService.Reset();
            ShellTile.Reset();
            reports.Clear();
            nextAnswer = MessageBoxResult.OK;
            Running = false;
        }

        public static void Tap(string name)
        {
            Run(() =>
            {
                ButtonBase button = Page.FindName(name) == null ? null : Element(name) as ButtonBase;
                if (button != null)
                {
                    if (!button.IsEnabled) throw new ActionException(name + " is disabled");
                    button.OnClick();
                    return;
                }
                IApplicationBar bar = Page.ApplicationBar;
                var items = bar != null && bar.IsVisible ? bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.IsMenuEnabled ? bar.MenuItems.Cast<ApplicationBarMenuItem>() : new ApplicationBarMenuItem[0]) : new ApplicationBarMenuItem[0];
                ApplicationBarMenuItem item = items.FirstOrDefault(i => i.Text == name);
                if (item == null) throw new ActionException("Nothing to tap named " + name);
                if (!item.IsEnabled) throw new ActionException(name + " is disabled");
                item.PerformClick();
            });
        }

        public static void Pick(string name, int index)
        {
            Run(() =>
            {
                Selector selector = Element<Selector>(name);
                if (index < 0 || index >= selector.Shown.Count) throw new ActionException(name + " has no item " + index);
                selector.SelectedIndex = index;
            });
        }

        public static void Type(string name, string text)
        {
            Run(() => Element<TextBox>(name).Text = text);
        }

        /// <summary>A date (yyyy-MM-dd) or time (HH:mm) chosen on the picker's own page.</summary>
        public static void Set(string name, string value)
        {
            Run(() =>
            {
                DateTimePickerBase picker = Element<DateTimePickerBase>(name);
                DateTime old = picker.Value ?? DateTime.Now;
                picker.RaiseGotFocus();
                PhoneApplicationPage page = Page;
                page.NavigatedFrom(new NavigationEventArgs(null, NavigationMode.New, null));
                DateTime chosen = picker is DatePicker
                    ? DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture).Add(old.TimeOfDay)
                    : old.Date.Add(DateTime.ParseExact(value, "HH:mm", CultureInfo.InvariantCulture).TimeOfDay);
                picker.Value = chosen;
                page.NavigatedTo(new NavigationEventArgs(null, NavigationMode.Back, page));
                page.RaiseLoaded();
            });
        }

        /// <summary>The answer that the next message box gets.</summary>
        public static void Answer(bool ok)
        {
            nextAnswer = ok ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }

        /// <summary>The hardware back key: back a page, or close the app on the first page.</summary>
        public static void Back()
        {
            Run(() =>
            {
                var e = new CancelEventArgs();
                Page.PressBack(e);
                if (e.Cancel) return;
                if (Frame.CanGoBack)
                {
                    Frame.GoBack();
                    return;
                }
                Close();
            });
        }

        /// <summary>The app closes, as Back from the first page or the end of the console's input does;
        /// an app in the background is ended without any event, as the phone ends it.</summary>
        public static void Close()
        {
            if (!Running) return;
            if (!InForeground)
            {
                Running = false;
                return;
            }
            Run(() =>
            {
                Page.NavigatedFrom(new NavigationEventArgs(null, NavigationMode.New, null));
                PhoneApplicationService.Current.RaiseClosing();
                Running = false;
            });
        }

        /// <summary>Start pressed: the app leaves the foreground.</summary>
        public static void Deactivate()
        {
            Run(() =>
            {
                Page.NavigatedFrom(new NavigationEventArgs(null, NavigationMode.New, null));
                PhoneApplicationService.Current.RaiseDeactivated();
                // Here the process always stays alive, so Activate finds every static and page as
                // they were left. The phone may instead tombstone a deactivated app and bring it
                // back with only its saved state.
                InForeground = false;
            });
        }

        /// <summary>The app comes back to the page it left.</summary>
        public static void Activate()
        {
            if (!Running || InForeground) throw new ActionException("The app is not in the background");
            InForeground = true;
            Run(() =>
            {
                PhoneApplicationService.Current.RaiseActivated();
                Page.NavigatedTo(new NavigationEventArgs(Frame.CurrentSource, NavigationMode.Back, Page));
                Page.RaiseLoaded();
            });
        }

        /// <summary>Runs the registered background agent once, in its own process, as the phone does.</summary>
        public static void RunAgent()
        {
            if (Running && InForeground) throw new ActionException("Agents run only while the app is not in the foreground");
            // Only the first registered ScheduledTask runs, and only when RunAgent is called. The
            // phone itself starts a periodic agent on its own schedule.
            ScheduledTask task = ScheduledActionService.All.OfType<ScheduledTask>().FirstOrDefault();
            if (task == null)
            {
                Report("no background agent is registered");
                return;
            }
            XElement agent = manifest.Descendants("BackgroundServiceAgent").First();
            Assembly source = Assembly.Load((string)agent.Attribute("Source"));
            var instance = (ScheduledTaskAgent)Activator.CreateInstance(source.GetType((string)agent.Attribute("Type"), true));
            System.IO.IsolatedStorage.IsolatedStorageSettings.Reset();
            instance.Invoke(task);
            System.IO.IsolatedStorage.IsolatedStorageSettings.Reset();
            Report(instance.Completed ? "background agent " + task.Name + " completed" : "background agent " + task.Name + " did not complete");
        }

        public static string TileBack { get { return ShellTile.Primary.BackContent; } }

        public static string CurrentPage { get { return Running ? Page.GetType().Name : null; } }

        internal static MessageBoxResult ShowMessage(string text, string caption, MessageBoxButton button)
        {
            // On the phone, a message box waits for the user's answer. Here the answer is set in
            // advance by Answer and returned at once. A preset Cancel applies to one box only,
            // then the answer goes back to OK. A box with only an OK button always gets OK.
            MessageBoxResult answer = button == MessageBoxButton.OK ? MessageBoxResult.OK : nextAnswer;
            nextAnswer = MessageBoxResult.OK;
            Report("message box: " + (string.IsNullOrEmpty(caption) ? "" : caption + ": ") + text + " [" + answer + "]");
            return answer;
        }

        internal static void Report(string line)
        {
            reports.Add(line);
        }

        /// <summary>What was reported since the last call, such as message boxes and the store page.</summary>
        public static List<string> TakeReports()
        {
            var taken = new List<string>(reports);
            reports.Clear();
            return taken;
        }

        public static object Element(string name)
        {
            if (!Running || !InForeground) throw new ActionException("The app is not in the foreground");
            object found = Page.FindName(name) ?? Tree.Descendants(Page).OfType<FrameworkElement>().FirstOrDefault(e => e.Name == name);
            if (found == null) throw new ActionException("Nothing on the page is named " + name);
            for (var e = found as FrameworkElement; e != null; e = e.Parent)
            {
                if (e.Visibility == Visibility.Collapsed) throw new ActionException(name + " is not visible");
            }
            return found;
        }

        private static T Element<T>(string name) where T : class
        {
            T found = Element(name) as T;
            if (found == null) throw new ActionException(name + " is not a " + typeof(T).Name);
            return found;
        }

        /// <summary>Runs a user action, then the navigations it asked for; an unhandled exception ends the app.</summary>
        private static void Run(Action action)
        {
            if (!Running) throw new ActionException("The app is not running");
            try
            {
                action();
                while (Running && Frame.HasPending) Frame.NavigateNext();
            }
            catch (ActionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                if (Application.Current != null && Application.Current.RaiseUnhandledException(ex)) return;
                Running = false;
                throw new AppEndedException(ex);
            }
        }

        /// <summary>The current page as a user sees it, with the app bar and the tile's back.</summary>
        public static string Screen()
        {
            var text = new StringBuilder();
            foreach (string line in TakeReports()) text.AppendLine("! " + line);
            if (!Running) text.AppendLine("(the app is closed)");
            else if (!InForeground) text.AppendLine("(the app is in the background)");
            else
            {
                text.AppendLine("== " + Page.GetType().Name + " ==");
                Render(Page.Content, text, "");
                IApplicationBar bar = Page.ApplicationBar;
                if (bar != null && bar.IsVisible)
                {
                    text.Append("app bar");
                    foreach (ApplicationBarMenuItem b in bar.Buttons) text.Append(" (" + b.Text + (b.IsEnabled ? "" : ", disabled") + ")");
                    if (bar.IsMenuEnabled && bar.MenuItems.Count > 0) text.Append(" menu: " + string.Join(", ", bar.MenuItems.Cast<ApplicationBarMenuItem>().Select(m => m.Text)));
                    text.AppendLine();
                }
            }
            text.AppendLine("tile back: " + TileBack);
            foreach (ScheduledAction action in ScheduledActionService.All) text.AppendLine("background agent: " + action.Name);
            return text.ToString();
        }

        private static void Render(object element, StringBuilder text, string indent)
        {
            var framework = element as FrameworkElement;
            if (framework == null || framework.Visibility == Visibility.Collapsed) return;
            string line = Describe(framework);
            if (line != null)
            {
                if (line.Length > 0) text.AppendLine(indent + line);
                return;
            }
            if (framework is Pivot)
            {
                var pivot = (Pivot)framework;
                text.AppendLine(indent + "pivot " + pivot.Name + ": " + string.Join(" ", pivot.Items.Cast<PivotItem>().Select(p => p == pivot.SelectedItem ? "[" + p.Header + "]" : p.Header.ToString())));
                if (pivot.SelectedItem != null) Render(((PivotItem)pivot.SelectedItem).Content, text, indent + "  ");
                return;
            }
            if (framework is ListBox)
            {
                var list = (ListBox)framework;
                text.AppendLine(indent + "list " + list.Name + ":" + (list.Shown.Count == 0 ? " (empty)" : ""));
                foreach (object item in list.Shown)
                {
                    text.AppendLine(indent + (item == list.SelectedItem ? "> " : "- ") + Inline(list.ItemTemplate.LoadContent(item)));
                }
                return;
            }
            if (framework is StackPanel && ((StackPanel)framework).Orientation == Orientation.Horizontal)
            {
                string joined = Inline(framework);
                if (joined.Length > 0) text.AppendLine(indent + joined);
                return;
            }
            // Buttons side by side share a line, as on a keypad.
            var buttons = new List<string>();
            foreach (object child in Tree.Children(framework))
            {
                if (child is Button && ((Button)child).Visibility == Visibility.Visible)
                {
                    buttons.Add(Describe((Button)child));
                    continue;
                }
                if (buttons.Count > 0) text.AppendLine(indent + string.Join(" ", buttons));
                buttons.Clear();
                Render(child, text, indent);
            }
            if (buttons.Count > 0) text.AppendLine(indent + string.Join(" ", buttons));
        }

        /// <summary>One line for a leaf element, or null for a container.</summary>
        private static string Describe(FrameworkElement element)
        {
            if (element is TextBlock) return string.IsNullOrWhiteSpace(((TextBlock)element).Text) ? "" : ((TextBlock)element).Text;
            if (element is TextBox) return "text box " + element.Name + ": \"" + ((TextBox)element).Text + "\"";
            if (element is RadioButton) return (((RadioButton)element).IsChecked == true ? "(o) " : "( ) ") + ((RadioButton)element).Content + Enabled((Control)element);
            if (element is ToggleButton) return (((ToggleButton)element).IsChecked == true ? "[x] " : "[ ] ") + ((ToggleButton)element).Content + Enabled((Control)element);
            if (element is Button) return "[" + ((Button)element).Content + "]" + Enabled((Control)element);
            if (element is Image) return "image " + ((Image)element).Source;
            if (element is Rectangle)
            {
                var fill = ((Rectangle)element).Fill as SolidColorBrush;
                return fill == null || double.IsNaN(element.Width) ? "" : "bar(" + fill.Color + ", " + element.Width + ")";
            }
            if (element is DatePicker) return "date " + element.Name + ": " + ((DatePicker)element).Value.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            if (element is TimePicker) return "time " + element.Name + ": " + ((TimePicker)element).Value.Value.ToString("HH:mm", CultureInfo.InvariantCulture);
            if (element is ListPicker)
            {
                var picker = (ListPicker)element;
                string header = picker.Header == null ? "" : " (" + picker.Header + ")";
                string selected = picker.SelectedItem == null ? "(none)" : picker.ItemTemplate == null ? picker.SelectedItem.ToString() : Inline(picker.ItemTemplate.LoadContent(picker.SelectedItem));
                return "picker " + picker.Name + header + ": " + selected + " [" + (picker.SelectedIndex + 1) + " of " + picker.Shown.Count + "]";
            }
            return null;
        }

        private static string Enabled(Control control)
        {
            return control.IsEnabled ? "" : " (disabled)";
        }

        private static string Inline(object element)
        {
            var framework = element as FrameworkElement;
            if (framework == null || framework.Visibility == Visibility.Collapsed) return "";
            string line = Describe(framework);
            if (line != null) return line;
            return string.Join(" | ", Tree.Children(framework).Select(Inline).Where(s => s.Length > 0));
        }
    }

    /// <summary>An action that the phone cannot carry out, such as a tap on nothing; the app goes on.</summary>
    public class ActionException : Exception
    {
        public ActionException(string message) : base(message) { }
    }

    /// <summary>An exception that no handler took: the app ended with it.</summary>
    public class AppEndedException : Exception
    {
        public AppEndedException(Exception inner) : base("The app ended with an unhandled exception: " + inner.Message, inner) { }
    }
}
