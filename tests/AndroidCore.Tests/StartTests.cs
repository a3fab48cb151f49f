/*
 * Checks the splash screen's start failure with no server: Device points the app at a loopback
 * port nothing listens on, so the splash shows an error dialog with Retry and Exit, and tapping
 * Retry replaces it with a new one while the splash stays.
 */
using System.Linq;
using Android.App;
using Android.Core.Sources.Screens.Splash;
using Android.Widget;
using Mobile.Tools;
using Xunit;

namespace AndroidCore.Tests
{
    public class StartTests
    {
        /// <summary>The error dialog the splash shows while no server answers, with its two buttons' texts.</summary>
        static (Dialog dialog, string retry, string exit) ErrorDialog(Dialog after = null)
        {
            // Waits for the newest dialog that is not after; with after null any dialog will do.
            var dialog = Device.Until(() => Host.Dialogs.LastOrDefault(d => d != after));
            return Host.Run(() => (dialog,
                ((Button)dialog.Window.DecorView.FindViewById(Android.Resource.Id.Button1)).Text,
                ((Button)dialog.Window.DecorView.FindViewById(Android.Resource.Id.Button2)).Text));
        }

        [Fact]
        public void WithNoServerTheSplashShowsTheStartErrorAndRetriesOnTap()
        {
            var first = ErrorDialog();

            Assert.IsType<SplashScreenActivity>(Host.CurrentActivity);
            Assert.Equal((Localized.Common.Button.Retry, Localized.Common.Button.Exit), (first.retry, first.exit));

            // Button1 is the framework's positive button, here Retry.
            Host.Run(() => first.dialog.Window.DecorView.FindViewById(Android.Resource.Id.Button1).PerformClick());
            var second = ErrorDialog(first.dialog);

            Assert.DoesNotContain(first.dialog, Host.Dialogs);
            Assert.IsType<SplashScreenActivity>(Host.CurrentActivity);
            Assert.Equal((Localized.Common.Button.Retry, Localized.Common.Button.Exit), (second.retry, second.exit));
        }
    }
}
