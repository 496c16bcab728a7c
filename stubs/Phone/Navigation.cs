// Stand-in for Silverlight for Windows Phone's navigation (System.Windows.Navigation), the phone page
// and frame (Microsoft.Phone.Controls), Pivot and the phone toolkit's pickers: only the members that
// the app's code and XAML use. Navigation is carried out once the running handler returns.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using PhoneStandIn;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri, NavigationMode mode, object content)
        {
            Uri = uri;
            NavigationMode = mode;
            Content = content;
        }

        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        public object Content { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception ex) { Uri = uri; Exception = ex; }
        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationContext
    {
        private Dictionary<string, string> queryString = new Dictionary<string, string>();
        public IDictionary<string, string> QueryString { get { return queryString; } }
    }

    public class JournalEntry
    {
        public Uri Source { get; internal set; }
        internal Microsoft.Phone.Controls.PhoneApplicationPage Page { get; set; }
    }

    public class NavigationService
    {
        private Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        private NavigationContext navigationContext = new NavigationContext();

        public IApplicationBar ApplicationBar { get; set; }
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get { return navigationContext; } }

        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnBackKeyPress(CancelEventArgs e) { }

        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void NavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }

        internal void PressBack(CancelEventArgs e)
        {
            if (BackKeyPress != null) BackKeyPress(this, e);
            OnBackKeyPress(e);
        }
    }

    /// <summary>
    /// Keeps the pages in a back stack. Navigate only queues the request; the device carries it out
    /// once the running handler returns, as the phone's dispatcher does.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private List<JournalEntry> backStack = new List<JournalEntry>();
        private Queue<Uri> pending = new Queue<Uri>();
        private NavigationService service;

        public PhoneApplicationFrame()
        {
            service = new NavigationService(this);
        }

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public Uri CurrentSource { get; private set; }
        public IEnumerable<JournalEntry> BackStack { get { return backStack.AsEnumerable().Reverse().ToList(); } }

        internal PhoneApplicationPage CurrentPage { get { return Content as PhoneApplicationPage; } }
        internal bool HasPending { get { return pending.Count > 0; } }
        internal bool CanGoBack { get { return backStack.Count > 0; } }

        public bool Navigate(Uri source)
        {
            pending.Enqueue(source);
            return true;
        }

        /// <summary>Removes the most recent entry of the back stack.</summary>
        public JournalEntry RemoveBackEntry()
        {
            JournalEntry last = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            return last;
        }

        /// <summary>Carries out the oldest queued navigation: a new page instance.</summary>
        internal void NavigateNext()
        {
            // No Navigating step comes before the new page is built, so nothing can cancel a
            // navigation in this stub, unlike Silverlight, where the frame's Navigating event or
            // the old page's OnNavigatingFrom can cancel it.
            Uri uri = pending.Dequeue();
            PhoneApplicationPage page;
            try
            {
                page = (PhoneApplicationPage)XamlLoader.CreatePage(uri, Application.Current.GetType().Assembly);
            }
            catch (Exception ex)
            {
                var failed = new NavigationFailedEventArgs(uri, ex);
                if (NavigationFailed != null) NavigationFailed(this, failed);
                if (failed.Handled) return;
                throw;
            }
            string original = uri.OriginalString;
            int query = original.IndexOf('?');
            if (query >= 0)
            {
                foreach (string pair in original.Substring(query + 1).Split('&'))
                {
                    string[] parts = pair.Split(new[] { '=' }, 2);
                    page.NavigationContext.QueryString[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
                }
            }
            page.NavigationService = service;
            PhoneApplicationPage old = CurrentPage;
            var e = new NavigationEventArgs(uri, NavigationMode.New, page);
            if (old != null)
            {
                old.NavigatedFrom(e);
                backStack.Add(new JournalEntry { Source = CurrentSource, Page = old });
            }
            Show(page, uri, e);
        }

        internal void GoBack()
        {
            JournalEntry entry = RemoveBackEntry();
            var e = new NavigationEventArgs(entry.Source, NavigationMode.Back, entry.Page);
            CurrentPage.NavigatedFrom(e);
            Show(entry.Page, entry.Source, e);
        }

        private void Show(PhoneApplicationPage page, Uri uri, NavigationEventArgs e)
        {
            Content = page;
            CurrentSource = uri;
            if (Navigated != null) Navigated(this, e);
            page.NavigatedTo(e);
            page.RaiseLoaded();
        }
    }

    public class Pivot : System.Windows.Controls.Primitives.Selector
    {
        public Pivot() { SelectsFirst = true; }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    /// <summary>The phone toolkit's picker: selects its first item when given items.</summary>
    public class ListPicker : System.Windows.Controls.Primitives.Selector
    {
        public ListPicker() { SelectsFirst = true; }

        public object Header { get; set; }
        public DataTemplate FullModeItemTemplate { get; set; }
    }

    public class DateTimeValueChangedEventArgs : EventArgs
    {
        public DateTimeValueChangedEventArgs(DateTime? oldDateTime, DateTime? newDateTime)
        {
            OldDateTime = oldDateTime;
            NewDateTime = newDateTime;
        }

        public DateTime? OldDateTime { get; private set; }
        public DateTime? NewDateTime { get; private set; }
    }

    /// <summary>The toolkit's date and time pickers: ValueChanged is raised whenever Value changes.</summary>
    public class DateTimePickerBase : Control
    {
        private DateTime? value = DateTime.Now;

        public DateTime? Value
        {
            get { return value; }
            set
            {
                DateTime? old = this.value;
                if (old == value) return;
                this.value = value;
                if (ValueChanged != null) ValueChanged(this, new DateTimeValueChangedEventArgs(old, value));
            }
        }

        public event EventHandler<DateTimeValueChangedEventArgs> ValueChanged;
    }

    public class DatePicker : DateTimePickerBase { }

    public class TimePicker : DateTimePickerBase { }
}
