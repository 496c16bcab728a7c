using System;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Phone.Marketplace;
using PhoneStandIn;
using Xunit;

// One stand-in phone per process: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Expenser.Tests
{
    /// <summary>Drives the app on the stand-in phone as a user does.</summary>
    internal static class Phone
    {
        /// <summary>A new phone (en-US, dark theme, trial, empty store) with the app launched.</summary>
        public static void Start()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("en-US");
            Theme.Light = false;
            LicenseInformation.FullLicenseForTest = false;
            Device.Wipe();
            Device.Launch(typeof(App).Assembly);
        }

        public static void Relaunch()
        {
            Device.Close();
            Device.Launch(typeof(App).Assembly);
        }

        /// <summary>Taps the keypad: digits, "." for the separator and "&lt;" for backspace.</summary>
        public static string Keys(string keys)
        {
            string[] digits = { "Zero", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine" };
            foreach (char key in keys)
            {
                Device.Tap(key == '.' ? "DecimalButton" : key == '<' ? "BackspaceButton" : digits[key - '0'] + "Button");
            }
            return Text("DisplayTextBlock");
        }

        public static void Record(string keys, int category)
        {
            Keys(keys);
            Device.Pick("tagListPicker", category);
            Device.Tap("RecordButton");
        }

        /// <summary>A record file as the main page names it, for a moment other than now.</summary>
        public static string AddRecord(DateTime when, string amount, string category, string brush)
        {
            string name = when.ToString("yyyy_MM_dd_HH_mm_ss_", CultureInfo.InvariantCulture) + amount.PadLeft(7, '-') + "_0_1_" + category.PadLeft(15, '-') + "_" + brush + ".txt";
            using (var store = IsolatedStorageFile.GetUserStoreForApplication()) store.CreateFile(name).Dispose();
            return name;
        }

        /// <summary>Opens each file in the store for itself alone, which throws while the app still holds one open.</summary>
        public static void OpenEachFileAlone()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (string name in store.GetFileNames()) store.OpenFile(name, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            }
        }

        /// <summary>The record files in the store, the deleted ("0000") ones left out.</summary>
        public static string[] Records()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.GetFileNames().Where(f => f.EndsWith(".txt") && !f.StartsWith("0000")).OrderBy(f => f, StringComparer.Ordinal).ToArray();
            }
        }

        public static string Text(string name)
        {
            return ((TextBlock)Device.Element(name)).Text;
        }

        /// <summary>The screen's lines that a list shows for its items.</summary>
        public static string[] Items(string list)
        {
            string[] lines = Device.Screen().Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            int start = Array.FindIndex(lines, l => l.Trim().StartsWith("list " + list + ":"));
            return lines.Skip(start + 1).TakeWhile(l => l.TrimStart().StartsWith("- ") || l.TrimStart().StartsWith("> ")).Select(l => l.Trim().Substring(2)).ToArray();
        }
    }
}
