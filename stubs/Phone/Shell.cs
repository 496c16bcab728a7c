// Stand-in for Microsoft.Phone's shell, scheduler, marketplace and tasks (Microsoft.Phone.Shell,
// .Scheduler, .Marketplace, .Tasks) and for the phone's IsolatedStorageSettings: only the members that
// the app's code uses. The licence always answers trial unless a test's own call sets it to full.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using PhoneStandIn;

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    /// <summary>The app's lifetime object: session state and the four lifetime events.</summary>
    public class PhoneApplicationService
    {
        private Dictionary<string, object> state = new Dictionary<string, object>();

        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; internal set; }
        public IDictionary<string, object> State { get { return state; } }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching() { if (Launching != null) Launching(this, new LaunchingEventArgs()); }
        internal void RaiseActivated() { if (Activated != null) Activated(this, new ActivatedEventArgs()); }
        internal void RaiseDeactivated() { if (Deactivated != null) Deactivated(this, new DeactivatedEventArgs()); }
        internal void RaiseClosing() { if (Closing != null) Closing(this, new ClosingEventArgs()); }
    }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        bool IsMenuEnabled { get; set; }
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    public class ApplicationBar : IApplicationBar
    {
        private ArrayList buttons = new ArrayList();
        private ArrayList menuItems = new ArrayList();

        public ApplicationBar()
        {
            IsVisible = true;
            IsMenuEnabled = true;
        }

        public bool IsVisible { get; set; }
        public bool IsMenuEnabled { get; set; }
        public IList Buttons { get { return buttons; } }
        public IList MenuItems { get { return menuItems; } }
    }

    public class ApplicationBarMenuItem
    {
        public ApplicationBarMenuItem() { IsEnabled = true; }

        public string Text { get; set; }
        public bool IsEnabled { get; set; }

        public event EventHandler Click;

        internal void PerformClick()
        {
            // PerformClick raises Click whatever IsEnabled holds; on the phone a disabled
            // application bar button or menu item does not respond to a tap.
            if (Click != null) Click(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public abstract class ShellTileData { }

    public class StandardTileData : ShellTileData
    {
        public string BackTitle { get; set; }
        public string BackContent { get; set; }
        public Uri BackBackgroundImage { get; set; }
    }

    /// <summary>The app's tiles: the primary tile only. Update keeps the fields that the new data sets.</summary>
    public class ShellTile
    {
        private static ShellTile primary = new ShellTile();

        public static IEnumerable<ShellTile> ActiveTiles { get { return new[] { primary }; } }

        internal string BackTitle { get; private set; }
        internal string BackContent { get; private set; }
        internal static ShellTile Primary { get { return primary; } }

        public void Update(ShellTileData data)
        {
            var standard = (StandardTileData)data;
            if (standard.BackTitle != null) BackTitle = standard.BackTitle;
            if (standard.BackContent != null) BackContent = standard.BackContent;
        }

        internal static void Reset()
        {
            primary = new ShellTile();
        }
    }
}

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name) : base(name) { }
        public string Description { get; set; }
    }

    public sealed class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name) : base(name) { }
    }

    /// <summary>The phone's registry of the app's scheduled actions; it outlives the app's process.</summary>
    public static class ScheduledActionService
    {
        private static Dictionary<string, ScheduledAction> actions = new Dictionary<string, ScheduledAction>();

        internal static IEnumerable<ScheduledAction> All { get { return actions.Values; } }

        public static ScheduledAction Find(string name)
        {
            ScheduledAction action;
            return actions.TryGetValue(name, out action) ? action : null;
        }

        public static void Add(ScheduledAction action)
        {
            if (actions.ContainsKey(action.Name))
            {
                throw new InvalidOperationException("BNS Error: The action name already exists");
            }
            // A PeriodicTask whose Description was never set is added here like any other action,
            // unlike the phone, where adding a periodic task without a Description throws.
            actions.Add(action.Name, action);
        }

        public static void Remove(string name)
        {
            actions.Remove(name);
        }

        internal static void Reset()
        {
            actions.Clear();
        }
    }

    public abstract class BackgroundAgent
    {
        internal bool Completed { get; private set; }

        protected void NotifyComplete()
        {
            Completed = true;
        }
    }

    public abstract class ScheduledTaskAgent : BackgroundAgent
    {
        protected abstract void OnInvoke(ScheduledTask task);

        internal void Invoke(ScheduledTask task)
        {
            OnInvoke(task);
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>The store's licence for the app: an unpaid app, so always a trial.</summary>
    public sealed class LicenseInformation
    {
        /// <summary>Set only by a test's own call; nothing in the stand-in phone sets it.</summary>
        internal static bool FullLicenseForTest;

        public bool IsTrial()
        {
            return !FullLicenseForTest;
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    /// <summary>Opens the app's store page: tells the device and changes nothing.</summary>
    public class MarketplaceDetailTask
    {
        public void Show()
        {
            Device.Report("store page opened");
        }
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// The app's settings, kept in the file "__ApplicationSettings" at the root of the app's isolated
    /// store (created when first opened), one "type key value" line each, types preserved.
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;
        private Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null) applicationSettings = Open();
                return applicationSettings;
            }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object found;
            if (values.TryGetValue(key, out found) && found is T)
            {
                value = (T)found;
                return true;
            }
            value = default(T);
            return false;
        }

        public void Save()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.OpenFile(FileName, FileMode.Create, FileAccess.Write)))
            {
                foreach (var pair in values)
                {
                    string text = pair.Value is DateTime ? ((DateTime)pair.Value).ToString("o", CultureInfo.InvariantCulture)
                        : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                    writer.WriteLine(pair.Value.GetType().Name + " " + Uri.EscapeDataString(pair.Key) + " " + Uri.EscapeDataString(text));
                }
            }
        }

        private static IsolatedStorageSettings Open()
        {
            var settings = new IsolatedStorageSettings();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var reader = new StreamReader(store.OpenFile(FileName, FileMode.OpenOrCreate, FileAccess.Read)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Split(' ');
                    string text = Uri.UnescapeDataString(parts[2]);
                    object value;
                    switch (parts[0])
                    {
                        case "Boolean": value = bool.Parse(text); break;
                        case "Int32": value = int.Parse(text, CultureInfo.InvariantCulture); break;
                        case "Double": value = double.Parse(text, CultureInfo.InvariantCulture); break;
                        case "DateTime": value = DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind); break;
                        // Any other type, such as a long or one of the app's classes, comes back
                        // as its string text after a reload in this stub, whereas the phone's
                        // settings serialize each value and restore it with its own type.
                        default: value = text; break;
                    }
                    settings.values[Uri.UnescapeDataString(parts[1])] = value;
                }
            }
            return settings;
        }

        internal static void Reset()
        {
            applicationSettings = null;
        }
    }
}
