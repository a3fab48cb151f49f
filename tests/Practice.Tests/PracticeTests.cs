using Android.App;
using Android.Core.Sources;
using Android.Core.Sources.Keyboard;
using Android.Core.Sources.Practice;
using Android.Core.Sources.Practice.Widgets;
using Android.Core.Sources.Screens.Registration;
using System.Linq;
using Android.Views;
using Android.Widget;
using Mobile.Core.ViewModel.Practice;
using Xunit;
using Tab = Android.Core.Sources.Models.Tab;

namespace App.Tests
{
    public class PracticeTests
    {

        /// <summary>
        /// Brings the app to the home screen: through the first run if it has not been made yet.
        /// </summary>
        static void Home() => Phone.Onward("finish_practice");

        static int Id(string name) => (int)typeof(Android.Core.Resource.Id).GetField(name).GetValue(null);

        static string Correct() => Host.Run(() => ((PracticeActivity)Host.CurrentActivity).Model.CurrentExerciseSession.exercise.correctAnswer.value);

        static string[] Options() => Host.Run(() => Phone.All(Phone.Shown("options_container")).OfType<TextView>().Select(t => t.Text).Where(t => !string.IsNullOrEmpty(t)).ToArray());

        static string[] Snippets() => Host.Run(() => ((PracticeActivity)Host.CurrentActivity).Model.Snippets.Select(s => s.text).ToArray());

        /// <summary>A finger's down and up on a view that takes touches itself, at this point of it.</summary>
        static void Touch(View view, float x = 0, float y = 0) => Host.Run(() =>
        {
            var time = Android.OS.SystemClock.UptimeMillis();
            view.DispatchTouchEvent(MotionEvent.Obtain(time, time, MotionEventActions.Down, x, y, 0));
            view.DispatchTouchEvent(MotionEvent.Obtain(time, time + 50, MotionEventActions.Up, x, y, 0));
        });

        /// <summary>The word part of the drag and drop board that is still to place.</summary>
        static View Piece(string text) => Host.Run(() => Phone.All(Phone.Shown("uncombined_grid")).OfType<SnippetContainerView.ZigZagLinearLayout>().First(p => p.Enabled && p.TextView.Text == text));

        /// <summary>Touches this word of the tap-the-word sentence, found through the text's layout.</summary>
        static void TapWord(string word)
        {
            var view = (TextView)Phone.View("activationText");
            var (x, y) = Host.Run(() =>
            {
                var at = System.Text.RegularExpressions.Regex.Match(view.Text, $@"\b{word}\b").Index + 1;
                return (view.TotalPaddingLeft + view.Layout.GetPrimaryHorizontal(at), view.TotalPaddingTop + view.Layout.GetLineTop(view.Layout.GetLineForOffset(at)) + 1f);
            });
            Touch(view, x, y);
        }

        /// <summary>Touches the middle of the practice keyboard's key with this code.</summary>
        static void Key(int code)
        {
            var keyboard = (CustomKeyboard)Phone.View("keyboard");
            var (x, y) = Host.Run(() => keyboard.GetKeyboard().Keys.Where(k => k.Codes[0] == code).Select(k => (keyboard.PaddingLeft + k.X + k.Width / 2f, keyboard.PaddingTop + k.Y + k.Height / 2f)).First());
            Touch(keyboard, x, y);
        }

        /// <summary>Types the word on the practice keyboard and answers with it.</summary>
        static void Answer(string word)
        {
            foreach (var letter in word)
                Key(letter);
            Key(CustomKeyboard.CodeSkipOrAnswer);
        }

        /// <summary>Taps the hint of this kind on the hint panel, and USE HINT where it costs.</summary>
        static T UseHint<T>() where T : class, IHintViewModel
        {
            var hint = Host.Run(() =>
            {
                var hints = ((PracticeActivity)Host.CurrentActivity).Model.HintsViewModel;
                var at = Enumerable.Range(0, hints.HintsCount).First(i => hints.GetViewModel(Mobile.Core.Tools.IndexPath.CreateFlat(i)) is T);
                ((Android.Support.V7.Widget.RecyclerView)Phone.Shown("hint_panel")).FindViewHolderForAdapterPosition(at).ItemView.PerformClick();
                return (T)hints.GetViewModel(Mobile.Core.Tools.IndexPath.CreateFlat(at));
            });
            if (!hint.IsFree)
                Phone.Tap("buttonUseHint");
            Host.WaitIdle();
            return hint;
        }

        static string Gap() => Host.Run(() => ((EditText)Phone.Shown("edit_text")).Text);

        static string Feedback(string start) => Phone.Until(() => Host.Run(() => Phone.All(Host.CurrentActivity.Window.DecorView).OfType<TextView>()
            .FirstOrDefault(t => t.Id == Id("messageTextView") && t.IsShown && t.Text.StartsWith(start))?.Text));

        /// <summary>Moves the date on a day at a time, past the days with nothing due (declining the offered unit), to the practice that shows this view.</summary>
        static void OnALaterDay(string idName, ref int day)
        {
            while (true)
            {
                SolvoVia.Common.SystemDate.SetCurrentDate(System.DateTime.Now.AddDays(day++));
                Home();
                Phone.Tap("start_practice");
                if (Phone.Until(() => Host.CurrentActivity is PracticeActivity ? Phone.Shown(idName) : Phone.Shown("dialog_positive_button")).Id == Id(idName))
                    return;
                Phone.Tap("dialog_positive_button");
            }
        }

        /// <summary>Answers each exercise right up to the summary; says how many cards were presented and chosen.</summary>
        static (int presented, int chosen) PractiseToTheSummary()
        {
            var presented = 0;
            var chosen = 0;
            while (Phone.Until(() => Phone.Shown("labelDone") ?? Phone.Shown("btnBadgeClose") ?? Phone.Shown("retype_btn") ?? Phone.Shown("add_to_practice") ?? Phone.Shown("options_container")
                                     ?? Phone.Shown("uncombined_grid") ?? Phone.Shown("activationText") ?? Phone.Shown("continue_button") ?? Phone.Shown("edit_text")) is var next
                   && next.Id != Id("labelDone"))
            {
                if (next.Id == Id("options_container"))
                {
                    Phone.TapItem("options_container", Correct());
                    chosen++;
                }
                else if (next.Id == Id("uncombined_grid"))
                {
                    foreach (var piece in Snippets())
                        Touch(Piece(piece));
                    Phone.Tap("retype_btn");
                }
                else if (next.Id == Id("activationText"))
                {
                    TapWord(Correct());
                    Phone.Tap("retype_btn");
                }
                else if (next.Id == Id("edit_text"))
                {
                    Answer(Correct());
                    Phone.Tap("continue_button");
                }
                else
                {
                    presented += next.Id == Id("add_to_practice") ? 1 : 0;
                    Phone.Tap(next);
                }
            }
            return (presented, chosen);
        }

        /// <summary>
        /// The due cards are presented, then on later days chosen, put together from their parts,
        /// tapped in a sentence and typed into its gap; a wrong option, part or word keeps the
        /// exercise; in the gap a wrong word, a slip, a hint, giving up and a report on the feedback,
        /// and in the next the other hints.
        /// </summary>
        [Fact]
        public void DueCards_ArePresented_ThenChosen_PutTogether_Tapped_AndTyped_OnLaterDays()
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
            var day = 1;
            try
            {
                for (; Phone.Shown("options_container") == null; day++)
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

                // With the experience earned, the home screen asks for a rating, with its title and buttons; Not now closes it.
                Host.Run(() => Host.Back());
                Home();
                var rating = new[] {"title_text_view", "no_button", "yes_button"}.Select(id => (TextView)Phone.View(id)).ToList();
                Assert.Equal(new[] {"Rate the app", "Not now", "Rate now"}, Host.Run(() => rating.Select(t => t.Text).ToArray()));
                Phone.Tap("no_button");
                Phone.Until(() => Host.Dialogs.Any() ? null : "");

                // Drag and drop: a part out of turn stays on the board, the parts in turn make the word.
                OnALaterDay("uncombined_grid", ref day);
                var parts = Snippets();
                if (parts.Length > 1)
                {
                    Touch(Piece(parts.Last()));
                    Assert.Equal("", Host.Run(() => ((TextView)Phone.Shown("result_text_view")).Text));
                }
                foreach (var part in parts)
                    Touch(Piece(part));
                Assert.Equal(Correct() + " ", Host.Run(() => ((TextView)Phone.Shown("result_text_view")).Text));
                Phone.Tap("retype_btn");
                PractiseToTheSummary();

                // Tap the word: a wrong word gives no Continue, the right one does.
                Host.Run(() => Host.Back());
                OnALaterDay("activationText", ref day);
                right = Correct();
                TapWord(Host.Run(() => ((TextView)Phone.Shown("activationText")).Text).Split(' ', ',', '.', '?').First(w => w.Length > 2 && w != right));
                Host.WaitIdle();
                Assert.Null(Phone.Shown("retype_btn"));
                TapWord(right);
                Phone.Tap("retype_btn");
                PractiseToTheSummary();

                // The gap, typed on the practice keyboard: a wrong word, reported as wrong feedback, a slip,
                // the first letter hint and the rest of the word.
                Host.Run(() => Host.Back());
                OnALaterDay("edit_text", ref day);
                right = Correct();
                Answer("table");
                Feedback("'table' is not the word");
                Phone.Tap("feedbackButton");
                Phone.Tap(Host.Run(() => Phone.All(Host.Dialogs.Last().Window.DecorView).OfType<TextView>().First(t => t.Text == "I think this feedback is wrong")));
                Phone.Type("message", "It says table is wrong.");
                Phone.Tap("send");
                Phone.Until(() => Host.Dialogs.Any() ? null : "");
                var report = System.IO.File.ReadAllText(System.IO.Path.Combine(Phone.server.dataFolder, "reports.txt"));
                Assert.Contains("\"generalMessage\":\"I think this feedback is wrong\",\"userMessage\":\"It says table is wrong.\"", report);

                var slip = right.Remove(right.Length - 2, 1);
                Answer(slip);
                Feedback($"Almost! Check the spelling of '{slip}'");
                UseHint<FirstLetterHintViewModel>();
                Assert.Matches($"\\W{right[0]}\\W", Gap());
                Answer(right.Substring(1));
                Feedback("Correct!");
                Assert.Contains($" {right} ", Gap().Replace('\u00a0', ' '));
                Phone.Tap("continue_button");

                // The next gap's hints, then giving up shows the word.
                Phone.Until(() => Correct() != right ? "" : null);
                right = Correct();
                // The hints: the definition and the translation service's word show under the sentence, the jumbled
                // letters leave the word's keys on, the audio plays, and a tapped one of the four options fills the gap.
                var definition = UseHint<DefinitionHintViewModel>();
                Assert.Contains(definition.Definition, Phone.Texts());
                var translated = UseHint<ExternalTranslationHintViewModel>();
                Phone.Until(() => !string.IsNullOrEmpty(translated.Definition) && Phone.Texts().Contains(translated.Definition) ? "" : null);
                UseHint<HighlightHintViewModel>();
                var keys = Host.Run(() => ((CustomKeyboard)Phone.Shown("keyboard")).GetKeyboard().Keys.Select(k => k.Codes[0]).ToList());
                Assert.All(right.ToLower(), letter => Assert.Contains(letter, keys));
                Assert.DoesNotContain(keys, k => k >= 'a' && k <= 'z' && !right.ToLower().Contains((char)k));
                Assert.True(UseHint<AudioHintViewModel>().IsActivated);
                var options = UseHint<MultipleChoiceHintViewModel>();
                var wrong = Host.Run(() => Enumerable.Range(0, options.OptionsCount).Select(options.GetOption).First(o => o != right));
                Phone.Tap(Host.Run(() => Phone.All(Phone.Shown("multipleoption_container")).OfType<TextView>().First(t => t.Text == wrong.ToUpper())));
                Assert.Contains(wrong, Gap());
                Assert.Null(Phone.Shown("multipleoption_container"));
                Key(CustomKeyboard.CodeGiveUp);
                Feedback($"The word we were looking for is '{right}'");
                Phone.Tap("continue_button");
                PractiseToTheSummary();
                Assert.Contains("DONE!", Phone.Texts());
                // With the experience earned, the home screen explains the due cards' badge in an onboarding tooltip.
                Host.Run(() => Host.Back());
                Phone.On<MainActivity>();
                Phone.TapTab(Tab.HOME_SCREEN);
                Phone.Until(() => Phone.Popups().SelectMany(p => Phone.All(p.ContentView)).OfType<TextView>().FirstOrDefault(t => t.Text.Contains("how many words you need to practise today")));
            }
            finally
            {
                SolvoVia.Common.SystemDate.ResetCurrentDate();
            }
        }
    }
}
