/*
 * Removes Book 1 from the content tab, adds it back through the word-list wizard, then checks the
 * list and the home tab.
 */
using Android.App;
using Xunit;
using Tab = Android.Core.Sources.Models.Tab;

namespace App.Tests
{
    /// <summary>The word lists (content) tab and its coursebook wizard, walked as a user does.</summary>
    public class WizardTests
    {
        [Fact]
        public void ARemovedCoursebook_IsAddedBackThroughTheWizard_AndTheListShowsItAgain()
        {
            PurchaseTests.Home();
            Phone.TapTab(Tab.CONTENT);
            Phone.Until(() => Phone.Texts().Contains("Book 1") ? "" : null);
            Phone.Tap("trash_button");
            Phone.Tap("dialog_negative_button");
            // Waits for Book 1 to vanish once the dialog is answered.
            Phone.Until(() => Phone.Texts().Contains("Book 1") ? null : "");

            Phone.Tap("add_textView");
            Phone.Until(() => Phone.Texts().Contains("Select word list") ? "" : null);
            Phone.Tap("toggle_button");
            Phone.Tap("ok_button");

            // Waits until the wizard's title is gone and Book 1 is listed again, then keeps those
            // texts for the checks.
            var list = Phone.Until(() => Phone.Shown("main_title_text_view") == null && Phone.Texts().Contains("Book 1") ? Phone.Texts() : null);
            Assert.Contains("Book 2", list);
            Assert.NotNull(Phone.TabView(Tab.HOME_SCREEN));
        }
    }
}
