/*
 * Drives the dictionary and content screens through the Phone and Host helpers. Each test starts
 * from the home tab by way of PurchaseTests.Home, then searches, taps rows or touches words. Views
 * are found through Phone, while each read of or action on a view itself is wrapped in Host.Run.
 * Waits are lambdas that give null while the expected state is missing, and a non-null value,
 * often an empty string, once it is there. All tests share one running app, so each relies on Home
 * to clear whatever the previous test left open.
 */
using System.Linq;
using Android.App;
using Android.Core.Sources;
using Android.Core.Sources.Models;
using Android.Views;
using Android.Widget;
using Xunit;

namespace App.Tests
{
    /// <summary>The content and dictionary jobs, as a user walks them from the home screen.</summary>
    public class DictionaryTests
    {
        /// <summary>
        /// Delegates to the purchase tests' reset, so every test here starts from the same state.
        /// </summary>
        static void Home() => PurchaseTests.Home();

        /// <summary>Taps the row of a list (a recycler view too) that shows this text, as a finger does: its nearest clickable view.</summary>
        static void TapRow(string listIdName, string text)
        {
            var list = Phone.View(listIdName);
            // Searches the whole subtree of the list, so a text nested deep inside a row's layout
            // is still found; the first text view whose text equals the given one exactly wins.
            var row = Phone.Until(() => Descendants(list).OfType<TextView>().FirstOrDefault(t => t.Text == text));
            Host.Run(() =>
            {
                View v = row;
                // Climbs from the matched text view to its first clickable ancestor; if none is
                // clickable, the loop stops at the topmost View parent and that one gets the
                // click.
                while (!v.Clickable && v.Parent is View parent)
                    v = parent;
                v.PerformClick();
            });
        }

        /// <summary>
        /// Walks a view tree depth first, yielding the view itself before its children, so a caller
        /// filtering with OfType also sees the root.
        /// </summary>
        static System.Collections.Generic.IEnumerable<View> Descendants(View view)
        {
            yield return view;
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    foreach (var child in Descendants(group.GetChildAt(i)))
                        yield return child;
        }

        static string Text(string idName)
        {
            var view = (TextView)Phone.View(idName);
            return Host.Run(() => view.Text);
        }

        static void Search(string text)
        {
            Home();
            Phone.Tap("search_view");
            Phone.Type("search_src_text", text);
        }

        /// <summary>A finger's down and up on this word of a text view, found through the view's text layout.</summary>
        static void TouchWord(string idName, string word)
        {
            var view = (TextView)Phone.View(idName);
            // Waits until the text holds the word, since IndexOf below would otherwise give -1.
            Phone.Until(() => view.Text.Contains(word) ? "" : null);
            Host.Run(() =>
            {
                var layout = view.Layout;
                var at = view.Text.IndexOf(word);
                // Layout positions are relative to the text area, so the total paddings are added.
                // The extra pixel puts the touch inside the word's first character rather than on
                // its edge.
                float x = view.TotalPaddingLeft + layout.GetPrimaryHorizontal(at) + 1, y = view.TotalPaddingTop + layout.GetLineTop(layout.GetLineForOffset(at)) + 1;
                var time = Android.OS.SystemClock.UptimeMillis();
                // Both events share one down time and the up comes 50 ms later, so together they
                // form a single tap.
                view.DispatchTouchEvent(MotionEvent.Obtain(time, time, MotionEventActions.Down, x, y, 0));
                view.DispatchTouchEvent(MotionEvent.Obtain(time, time + 50, MotionEventActions.Up, x, y, 0));
            });
        }

        [Fact]
        public void HomeShowsTheChosenBooksAndTheDueCards()
        {
            Home();
            Phone.Until(() => Phone.Texts().Contains("Everyday English Book 1") ? "" : null);
            // The due-cards badge must show some text, whatever the count.
            Assert.NotEqual("", Text("start_practice_bage"));
        }

        [Fact]
        public void LookingUpAWordShowsItsSensesAndTogglesItsPractice()
        {
            Search("apple");
            TapRow("recycler_view", "apple noun");
            Phone.Until(() => Phone.Texts().Contains("Apfel") ? "" : null);
            Phone.Tap("sense_container");
            Phone.Until(() => Phone.Texts().Contains("She eats an apple every day.") ? "" : null);
            var label = (TextView)Phone.View("inner_button");
            var before = Text("inner_button");
            Phone.Tap("add_to_practice");
            // The label changes on the first tap and returns to its earlier text on the second, so
            // the practice state is toggled both ways.
            Phone.Until(() => label.Text != before ? "" : null);
            Phone.Tap("add_to_practice");
            Phone.Until(() => label.Text == before ? "" : null);
        }

        [Fact]
        public void AWholeTextIsTranslatedByTheDictionaryService()
        {
            Search("the cat eats");
            TapRow("recycler_view", "the cat eats");
            Phone.Until(() => Phone.Texts().Contains("the cat essen") ? "" : null);
        }

        [Fact]
        public void TappingAWordOfTheTranslationOpensThatWord()
        {
            Search("apple eats");
            TapRow("recycler_view", "apple eats");
            TouchWord("output_tv", "essen");
            Phone.View("senses_list");
            Phone.Until(() => Phone.Texts().Contains("to put food in your mouth and swallow it") ? "" : null);
        }

        [Fact]
        public void AWordNotFoundIsRequestedFromTheServer()
        {
            Search("zzqx");
            TapRow("recycler_view", "zzqx");
            // Touching the unknown word in the output brings up the not-found instructions.
            TouchWord("output_tv", "zzqx");
            TouchWord("gt_instruction_label", "request a word");
            Phone.Tap("Button1");
            Phone.Until(() => Phone.Texts().Contains("Thank you for requesting this word") ? "" : null);
            var requested = System.IO.Path.Combine(Phone.server.dataFolder, "requested-words.txt");
            // The requested word is expected in the server's requests file, wrapped in quotes.
            Assert.Contains("\"zzqx\"", System.IO.File.ReadAllText(requested));
            Phone.Tap("Button3");
        }

        [Fact]
        public void TheAudioOfASensePlaysWithoutAnError()
        {
            Search("apple");
            TapRow("recycler_view", "apple noun");
            Phone.Tap("sense_container");
            Phone.Until(() => Phone.Texts().Contains("She eats an apple every day.") ? "" : null);
            // Takes the last shown playback button in the whole window, found after the example
            // sentence has opened.
            var audio = Host.Run(() => Descendants(Host.CurrentActivity.Window.DecorView).OfType<Android.Core.Sources.Widgets.AudioPlaybackBtn>().Last(v => v.IsShown));
            Phone.Tap(audio);
            // Gives playback time to start before waiting for idle, so an error dialog raised
            // while playing would be caught below.
            System.Threading.Thread.Sleep(1500);
            Host.WaitIdle();
            Assert.Empty(Host.Dialogs);
            Assert.Contains("She eats an apple every day.", Phone.Texts());
        }
    }
}
