// Small working replacement for WindowsPhoneRecipes.NonLinearNavigationService, written from its
// caller: navigating to a page that is already in the back stack returns the history to where it was
// on that page's first visit, so Back from a page reached again leaves it as it left it the first time.
using System;
using System.Linq;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace WindowsPhoneRecipes
{
    public class NonLinearNavigationService
    {
        private static NonLinearNavigationService instance = new NonLinearNavigationService();
        private PhoneApplicationFrame frame;

        public static NonLinearNavigationService Instance { get { return instance; } }

        public void Initialize(PhoneApplicationFrame rootFrame)
        {
            if (frame != null) frame.Navigated -= Frame_Navigated;
            frame = rootFrame;
            frame.Navigated += Frame_Navigated;
        }

        private void Frame_Navigated(object sender, NavigationEventArgs e)
        {
            if (e.NavigationMode != NavigationMode.New) return;
            string page = PagePath(e.Uri);
            if (!frame.BackStack.Any(entry => PagePath(entry.Source) == page)) return;
            // Back entries go, newest first, up to and including the earlier visit of this page.
            while (PagePath(frame.RemoveBackEntry().Source) != page) { }
        }

        /// <summary>The page a uri shows, whatever its query or the form of its path.</summary>
        private static string PagePath(Uri uri)
        {
            string path = uri.OriginalString.Split('?')[0];
            int component = path.IndexOf(";component", StringComparison.Ordinal);
            return component >= 0 ? path.Substring(component + ";component".Length) : path;
        }
    }
}
