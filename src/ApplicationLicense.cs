/*
 * Reports the Marketplace license state of the running app through two read-only properties that
 * always return opposite values. Each read creates a new LicenseInformation and calls IsTrial, so
 * nothing is cached between reads.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Marketplace;

namespace Expenser
{
    public class ApplicationLicense
    {
        public bool IsInTrialMode
        {
            get { 
            LicenseInformation licenseInformation = new LicenseInformation();

            return licenseInformation.IsTrial(); 
            } 
        }

        public bool IsFullRelease {
            get {
                LicenseInformation licenseInformation = new LicenseInformation();

                return !licenseInformation.IsTrial();
            }
        }
    }
}
