using Android.App;
using Android.Core.Sources;
using Android.Core.Sources.Practice;
using Android.Core.Sources.Screens.Registration;
using Xunit;
using Tab = Android.Core.Sources.Models.Tab;

namespace App.Tests
{
    public class PracticeTests
    {
        /// <summary>
        /// Brings the app to the home screen: through the first run if it has not been made yet.
        /// </summary>
        static void Home()
        {
            while (Phone.Until(() => Phone.Shown("listViewBooks") ?? Phone.Shown("btn_go_home") ?? Phone.Shown("tutorial_start_btn")
                                     ?? Phone.Shown("skip_registration_button") ?? Phone.Shown("lang_list") ?? Phone.Shown("finish_practice")
                                     ?? (Host.CurrentActivity is RegistrationActivity ? Phone.Shown("close_button") : null)
                                     ?? (Host.CurrentActivity is MainActivity ? Phone.TabView(Tab.HOME_SCREEN) : null)) is var next && next.Id != Id("listViewBooks"))
            {
                if (next.Id == Id("lang_list"))
                {
                    Phone.TapItem("lang_list", "German");
                    next = Phone.View("button_ok");
                }
                Phone.Tap(next);
            }
        }

        static int Id(string name) => (int)typeof(Android.Core.Resource.Id).GetField(name).GetValue(null);

        static string Correct() => Host.Run(() => ((PracticeActivity)Host.CurrentActivity).Model.CurrentExerciseSession.exercise.correctAnswer.value);

        [Fact]
        public void DueCards_FromTheHomeScreen_ArePractisedUpToTheSummaryWithItsXP()
        {
            Home();
            Phone.Tap("start_practice");
            Phone.On<PracticeActivity>();
            var presented = 0;
            var chosen = 0;
            for (var step = 0; step < 30 && Phone.Shown("labelDone") == null; step++)
            {
                var next = Phone.Until(() => Phone.Shown("labelDone") ?? Phone.Shown("retype_btn") ?? Phone.Shown("add_to_practice") ?? Phone.Shown("options_container"));
                if (next.Id == Id("options_container"))
                {
                    Phone.TapItem("options_container", Correct());
                    chosen++;
                }
                else if (next.Id != Id("labelDone"))
                {
                    presented += next.Id == Id("add_to_practice") ? 1 : 0;
                    Phone.Tap(next);
                }
            }
            var summary = Phone.Texts();

            Assert.Contains("DONE!", summary);
            Assert.True(presented + chosen > 0, $"{presented} cards presented, {chosen} chosen");
            Assert.Contains("XP", summary);
        }
    }
}
