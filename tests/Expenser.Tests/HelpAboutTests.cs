/*
 * Drives the help and about pages by taps and reads back the screen text and the current page
 * name. Each UI test starts from Phone.Start, which gives a fresh store in trial mode; the
 * converter test builds its objects directly.
 */
using System.Globalization;
using System.Windows;
using Microsoft.Phone.Marketplace;
using PhoneStandIn;
using Xunit;

namespace Expenser.Tests
{
    public class HelpAboutTests
    {
        [Fact]
        public void Help_ShowsItsTextAndTheLightIconsInTheLightTheme_AboutAndDoneReturn()
        {
            Phone.Start();
            // Set after Start, which picks the dark theme, so the help page loads the .light icon
            // variants instead of the plain ones.
            Theme.Light = true;
            Device.Tap("help");

            string screen = Device.Screen();
            Assert.Contains("Enter an amount on the keypad, pick a tag and log it.", screen);
            Assert.Contains("image /Images/log.light.png", screen);
            Assert.DoesNotContain("image /Images/log.png", screen);

            // About is opened from help here, so its done button must return to help rather than
            // jump to the main page.
            Device.Tap("about");
            Assert.Equal("AboutPage", Device.CurrentPage);
            Device.Tap("done");
            Assert.Equal("Help", Device.CurrentPage);
            Device.Tap("done");
            Assert.Equal("MainPage", Device.CurrentPage);
        }

        [Fact]
        public void About_BuyOpensTheStore_ChangeLogReturns_DoneGoesBackToMain()
        {
            Phone.Start();
            Device.Tap("about");

            Device.Tap("purchaseButton");
            Assert.Contains("store page opened", Device.TakeReports());
            // Buying only opens the store page; the licence stays in trial.
            Assert.True(new ApplicationLicense().IsInTrialMode);

            Device.Tap("change log");
            Assert.Equal("ChangeLogPage", Device.CurrentPage);
            Device.Tap("about");
            Assert.Equal("AboutPage", Device.CurrentPage);
            Device.Tap("done");
            Assert.Equal("MainPage", Device.CurrentPage);
        }

        [Fact]
        public void Converter_MapsBoolsAndVisibility_AndTheLicenceClassFollowsTheLicence()
        {
            var converter = new BooleanToVisibilityConverter();
            Assert.Equal(Visibility.Visible, converter.Convert(true, typeof(Visibility), null, CultureInfo.InvariantCulture));
            Assert.Equal(Visibility.Collapsed, converter.Convert(false, typeof(Visibility), null, CultureInfo.InvariantCulture));
            // A null value maps to Collapsed, the same as false.
            Assert.Equal(Visibility.Collapsed, converter.Convert(null, typeof(Visibility), null, CultureInfo.InvariantCulture));
            Assert.Equal(true, converter.ConvertBack(Visibility.Visible, typeof(bool), null, CultureInfo.InvariantCulture));
            Assert.Equal(false, converter.ConvertBack(Visibility.Collapsed, typeof(bool), null, CultureInfo.InvariantCulture));

            var license = new ApplicationLicense();
            LicenseInformation.FullLicenseForTest = false;
            Assert.True(license.IsInTrialMode);
            Assert.False(license.IsFullRelease);
            // The same license instance follows the flag, so its properties read the licence on
            // each access rather than caching it.
            LicenseInformation.FullLicenseForTest = true;
            Assert.False(license.IsInTrialMode);
            Assert.True(license.IsFullRelease);
            // Puts the shared static flag back to trial, because this test does not go through
            // Phone.Start.
            LicenseInformation.FullLicenseForTest = false;
        }
    }
}
