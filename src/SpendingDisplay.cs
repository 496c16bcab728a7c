/*
 * Builds a typed amount as a string, allowing at most one decimal marker and two digits after it.
 * Input is ignored once the string reaches seven characters. Every change is also written to
 * application state under "MainDisplayString". DisplayString and DecimalMarker must be set before
 * either method is called.
 */
using System;
using Microsoft.Phone.Shell;

namespace Expenser
{
    public class SpendingDisplay
    {
        PhoneApplicationService phoneAppService = PhoneApplicationService.Current;

        public string DecimalMarker { get; set; }
        public string DisplayString { get; set; }
        public string UpdateDisplay(string value)
        {
            // At seven or more characters the value is ignored, but the unchanged string is still
            // written to state and returned.
            if (DisplayString.Length < 7)
            {
                // If the display was a zero, overwrite it.
                if (DisplayString == "0")
                {
                    // With "." as the marker, typing "." on "0" gives "0." and typing "5" gives
                    // "5".
                    if (value == DecimalMarker)
                    {
                        DisplayString = "0" + value;
                    }
                    else
                    {
                        DisplayString = value;
                    }
                }
                else
                {
                    if (value == DecimalMarker)
                    {
                        // Test if there's already a decimal point, if so, don't let them put another one in.
                        if (DisplayString.IndexOf(DecimalMarker) == -1)
                        {
                            DisplayString = DisplayString + value;
                        }
                    }
                    else
                    {
                        // Don't add a new number if there's currently two digits after a decimal
                        if ((DisplayString.IndexOf(DecimalMarker) == DisplayString.Length - 3) && DisplayString.IndexOf(DecimalMarker) != -1)
                        {
                        }
                        else
                        {
                            // Reached when no marker is present or fewer than two digits follow
                            // it; for "12.34" the marker is at index 2 = length 5 − 3, so a
                            // further digit is dropped.
                            DisplayString = DisplayString + value;
                        }
                    }
                }
            }
            phoneAppService.State["MainDisplayString"] = DisplayString;
            return DisplayString;
        }

        public string Backspace()
        {
            int length = DisplayString.Length;
            // Requires a non-empty string, since Remove(-1, 1) throws; removing the last character
            // of "5" leaves an empty string rather than "0".
            DisplayString = DisplayString.Remove(length - 1, 1);
            phoneAppService.State["MainDisplayString"] = DisplayString;

            return DisplayString;
        }
    }
}
