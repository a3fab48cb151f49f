using Android.App;
using Android.Core.Sources;
using Android.Core.Sources.Practice;
using Android.Core.Sources.Screens.Registration;
using System.Linq;
using Android.Views;
using Android.Widget;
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

        static System.Collections.Generic.IEnumerable<View> All(View view) => new[] {view}.Concat(view is ViewGroup g ? Enumerable.Range(0, g.ChildCount).SelectMany(i => All(g.GetChildAt(i))) : new View[0]);

        static string[] Options() => Host.Run(() => All(Phone.Shown("options_container")).OfType<TextView>().Select(t => t.Text).Where(t => !string.IsNullOrEmpty(t)).ToArray());

        /// <summary>Answers each exercise right up to the summary; says how many cards were presented and chosen.</summary>
        static (int presented, int chosen) PractiseToTheSummary()
        {
            var presented = 0;
            var chosen = 0;
            while (Phone.Until(() => Phone.Shown("labelDone") ?? Phone.Shown("btnBadgeClose") ?? Phone.Shown("retype_btn") ?? Phone.Shown("add_to_practice") ?? Phone.Shown("options_container")) is var next
                   && next.Id != Id("labelDone"))
            {
                if (next.Id == Id("options_container"))
                {
                    Phone.TapItem("options_container", Correct());
                    chosen++;
                }
                else
                {
                    presented += next.Id == Id("add_to_practice") ? 1 : 0;
                    Phone.Tap(next);
                }
            }
            return (presented, chosen);
        }

        [Fact]
        public void DueCards_ArePresented_ThenChosenOnALaterDay_WhereAWrongOptionKeepsTheExercise()
        {
            Home();
            Phone.Tap("start_practice");
            Phone.On<PracticeActivity>();
            var (presented, _) = PractiseToTheSummary();
            var summary = Phone.Texts();

            Assert.Contains("DONE!", summary);
            Assert.True(presented > 0);
            Assert.Contains("XP", summary);

            Host.Run(() => Host.Back());
            try
            {
                for (var day = 1; Phone.Shown("options_container") == null; day++)
                {
                    SolvoVia.Common.SystemDate.SetCurrentDate(System.DateTime.Now.AddDays(day));
                    Home();
                    Phone.Tap("start_practice");
                    Phone.On<PracticeActivity>();
                    while (Phone.Until(() => Phone.Shown("options_container") ?? Phone.Shown("labelDone") ?? Phone.Shown("add_to_practice") ?? Phone.Shown("retype_btn")) is var next
                           && next.Id != Id("options_container") && next.Id != Id("labelDone"))
                        Phone.Tap(next);
                }
                var right = Correct();
                Phone.TapItem("options_container", Options().First(o => o != right));
                Host.WaitIdle();
                Assert.DoesNotContain("Continue", Phone.Texts());

                Phone.TapItem("options_container", right);
                Phone.Until(() => Phone.Texts().Contains("Continue") ? "" : null);
                PractiseToTheSummary();
                Assert.Contains("DONE!", Phone.Texts());
            }
            finally
            {
                SolvoVia.Common.SystemDate.ResetCurrentDate();
            }
        }
    }
}
