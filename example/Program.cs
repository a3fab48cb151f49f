// The device's part: starts the app in the host stand-in (its [Application] and launcher activity),
// prints the screen as text after every step and reads the user's taps from standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Core.Sources.Keyboard;
using Android.Views;
using Android.Widget;
using RecyclerView = Android.Support.V7.Widget.RecyclerView;

namespace Example
{
    public static class Program
    {
        const string Help = "? commands: tap <id[#n]|text> | word <id[#n]> <word> | key <label> … | time <hh:mm> | type <id[#n]> <text> | enter <id> | pick <id> <position> | gallery <file> | back | alarms | wait | quit";

        // Id names by value: the app's Resource.Id and the framework's Android.Resource.Id.
        static readonly Dictionary<int, string> IdNames = new[] {typeof(Android.Core.Resource.Id), typeof(Android.Resource.Id)}
            .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static))
            .Where(f => f.FieldType == typeof(int))
            .GroupBy(f => (int)f.GetValue(null))
            .ToDictionary(g => g.Key, g => g.First().Name);

        public static int Main(string[] args)
        {
            Host.Start(typeof(App.SolvoViaApplication).Assembly, args.Length > 0 ? args[0] : null);
            while (true)
            {
                Host.WaitIdle();
                Console.WriteLine(Host.Run(Screen));
                Console.Write("> ");
                var line = Console.ReadLine();
                if (line == null || line.Trim() == "quit")
                    break;
                string answer;
                try
                {
                    answer = Execute(line.Trim());
                }
                catch (Exception e)
                {
                    answer = "! " + e;
                }
                if (answer != null)
                    Console.WriteLine(answer);
            }
            Environment.Exit(0);
            return 0;
        }

        static string Execute(string line)
        {
            var words = line.Split(new[] {' '}, 3, StringSplitOptions.RemoveEmptyEntries);
            var command = words.FirstOrDefault() ?? "";
            var rest = line.Substring(command.Length).Trim();
            switch (command)
            {
                case "tap" when rest != "":
                    return Host.Run(() => Find(rest, out var view) ? Tap(view) : "no view " + rest);
                case "word" when words.Length == 3:
                    return Host.Run(() => Find(words[1], out var view) && view is TextView text ? TapWord(text, words[2]) : "no text " + words[1]);
                case "key" when rest != "":
                    return Keys(rest);
                case "time" when TimeSpan.TryParse(rest, out var time):  // the time picker's hour and minute, as turned by the user
                    return Host.Run(() =>
                    {
                        if (!(Windows().SelectMany(Visible).OfType<TimePicker>().FirstOrDefault() is TimePicker picker))
                            return "no time picker";
                        picker.Hour = time.Hours;
                        picker.Minute = time.Minutes;
                        return null;
                    });
                case "type" when words.Length == 3:
                    return Host.Run(() =>
                    {
                        if (!Find(words[1], out var view) || !(view is EditText field))
                            return "no field " + words[1];
                        field.RequestFocus();
                        field.Text = words[2];
                        field.SetSelection(field.Text.Length);
                        return null;
                    });
                case "enter" when words.Length == 2:
                    return Host.Run(() => Find(words[1], out var view) && view is EditText field
                        ? (field.OnKeyDown(Keycode.Enter, new KeyEvent(KeyEventActions.Down, Keycode.Enter)) ? null : "no action") : "no field " + words[1]);
                case "pick" when words.Length == 3 && int.TryParse(words[2], out var position):
                    return Host.Run(() => Find(words[1], out var view) ? Pick(view, position) : "no list " + words[1]);
                case "gallery" when rest != "":  // the device's gallery answers the app's request for a picture with that file
                    return Host.Answer(Result.Ok, new Android.Content.Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(System.IO.Path.GetFullPath(rest))))) ? null : "no picture asked for";
                case "back":
                    Host.Back();
                    return null;
                case "alarms":
                    return Host.DeliverAlarms(true) + " alarm(s) delivered";
                case "wait":
                    return null;
                default:
                    return Help;
            }
        }

        // The windows a tap reaches, the top one first: the top dialog; else the popups (newest first) down to one that
        // takes the focus, and the activity under popups that don't (a touch outside such a popup goes to the window under it).
        static IEnumerable<View> Windows()
        {
            if (Host.Dialogs.LastOrDefault() is Dialog dialog)
            {
                yield return dialog.Window.DecorView;
                yield break;
            }
            foreach (var popup in Popups().Reverse())
            {
                yield return popup.ContentView;
                if (popup.Focusable)
                    yield break;
            }
            if (Host.CurrentActivity != null)
                yield return Host.CurrentActivity.Window.DecorView;
        }

        static IEnumerable<PopupWindow> Popups()
        {
            var showing = typeof(PopupWindow).GetField("Showing", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            return ((IEnumerable<PopupWindow>)showing?.GetValue(null) ?? new PopupWindow[0]).ToList();
        }

        static string Screen()
        {
            var text = new StringBuilder();
            var activity = Host.CurrentActivity;
            text.AppendLine("== " + (activity?.GetType().Name ?? "(no activity)"));
            if (activity != null)
                Print(text, activity.Window.DecorView, 1);
            foreach (var dialog in Host.Dialogs)
            {
                text.AppendLine("-- dialog " + dialog.GetType().Name);
                Print(text, dialog.Window.DecorView, 1);
            }
            foreach (var popup in Popups())
            {
                text.AppendLine("-- popup");
                Print(text, popup.ContentView, 1);
            }
            return text.ToString().TrimEnd();
        }

        static void Print(StringBuilder text, View view, int depth)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                return;
            var line = Describe(view);
            if (line != null)
                text.Append(' ', 2 * depth).AppendLine(line);
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    Print(text, group.GetChildAt(i), line != null ? depth + 1 : depth);
        }

        // One line for a view that has an id, a text or a hint, or can be clicked, checked or typed into.
        static string Describe(View view)
        {
            var parts = new List<string> {view.GetType().Name};
            IdNames.TryGetValue(view.Id, out var id);
            if (id != null)
                parts.Add("#" + id);
            var textView = view as TextView;
            if (!string.IsNullOrEmpty(textView?.Text))
                parts.Add("\"" + textView.Text.Replace("\n", "\\n") + "\"");
            if (!string.IsNullOrEmpty(textView?.Hint))
                parts.Add("hint=\"" + textView.Hint + "\"");
            if (!string.IsNullOrEmpty(textView?.Error))
                parts.Add("error=\"" + textView.Error + "\"");
            if (view is Android.Webkit.WebView web && web.Url != null)
                parts.Add("url=" + web.Url + (web.LoadedData != null ? " html=\"" + new string(web.LoadedData.Take(80).ToArray()).Replace("\n", " ") + "…\"" : ""));
            if (view is TimePicker picker)
                parts.Add($"{picker.Hour:00}:{picker.Minute:00}");
            if (view is ICheckable checkable)
                parts.Add(checkable.Checked ? "[x]" : "[ ]");
            if (!view.Enabled)
                parts.Add("(disabled)");
            return parts.Count > 1 || view.Clickable || view is EditText ? string.Join(" ", parts) : null;
        }

        static IEnumerable<View> Visible(View view)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                yield break;
            yield return view;
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    foreach (var child in Visible(group.GetChildAt(i)))
                        yield return child;
        }

        // By id name, else by the exact text, else by a text containing the key; in the windows a tap reaches, the top one first.
        static bool Find(string key, out View found)
        {
            foreach (var window in Windows())
            {
                var views = Visible(window).ToList();
                var nth = key.LastIndexOf('#') is var at && at > 0 && int.TryParse(key.Substring(at + 1), out var n) ? n : 0;  // "edit_text#2": the 2nd of that id
                var name = nth > 0 ? key.Substring(0, key.LastIndexOf('#')) : key;
                found = views.Where(v => IdNames.TryGetValue(v.Id, out var id) && id == name).Skip(Math.Max(nth, 1) - 1).FirstOrDefault()
                        ?? views.FirstOrDefault(v => (v as TextView)?.Text == key)
                        ?? views.FirstOrDefault(v => (v as TextView)?.Text?.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0);
                if (found != null)
                    return true;
            }
            found = null;
            return false;
        }

        // A finger's down and up at a point of the view (its centre unless given), sent from its window's root as a touch on
        // the screen goes; where the layout leaves the point off a parent (the layouts give views no sizes) or draws another
        // view over it there, from the highest parent it is on and on top, and where it leaves it off the view, to the view.
        // A view with no room for its centre gets the touch itself, then its parents up to a list in turn where it takes none
        // (as a down that a child leaves goes on to its parent), and a click where none of them takes it (a list finds no item
        // with no room).
        static string Tap(View view, float? x = null, float? y = null)
        {
            float left = x ?? view.Width / 2f, top = y ?? view.Height / 2f;
            var on = left >= 0 && top >= 0 && left < view.Width && top < view.Height;
            var enabled = view.Enabled;
            if (!on && x == null)
            {
                for (var v = view; !Touch(v, left, top); )
                {
                    if (!(v.Parent is ViewGroup parent) || parent is AdapterView)
                        return Click(view);
                    (left, top, v) = (left + v.Left + v.TranslationX - parent.ScrollX, top + v.Top + v.TranslationY - parent.ScrollY, parent);
                }
                return enabled ? null : "disabled";
            }
            var from = view;
            while (on && from.Parent is ViewGroup parent)
            {
                float inParentLeft = left + from.Left + from.TranslationX - parent.ScrollX, inParentTop = top + from.Top + from.TranslationY - parent.ScrollY;
                if (!(on = inParentLeft >= 0 && inParentTop >= 0 && inParentLeft < parent.Width && inParentTop < parent.Height)
                    || Covered(parent, from, inParentLeft + parent.ScrollX, inParentTop + parent.ScrollY))
                    break;
                (from, left, top) = (parent, inParentLeft, inParentTop);
            }
            Touch(from, left, top);
            return enabled ? null : "disabled";
        }

        // Whether a visible child drawn after this one (above it) holds the point of the parent's content.
        static bool Covered(ViewGroup parent, View child, float x, float y)
        {
            for (int i = parent.IndexOfChild(child) + 1; i < parent.ChildCount; i++)
            {
                var over = parent.GetChildAt(i);
                float overLeft = x - over.Left - over.TranslationX, overTop = y - over.Top - over.TranslationY;
                if (over.Visibility == ViewStates.Visible && overLeft >= 0 && overTop >= 0 && overLeft < over.Width && overTop < over.Height)
                    return true;
            }
            return false;
        }

        // A finger's down at the point, and its up where the view took the down; whether it did.
        static bool Touch(View from, float left, float top)
        {
            var time = Android.OS.SystemClock.UptimeMillis();
            var taken = from.DispatchTouchEvent(MotionEvent.Obtain(time, time, MotionEventActions.Down, left, top, 0));
            if (taken)
                from.DispatchTouchEvent(MotionEvent.Obtain(time, time + 50, MotionEventActions.Up, left, top, 0));
            return taken;
        }

        // The click of a view, or of its nearest ancestor that takes clicks; an item of a list view is clicked as an item.
        static string Click(View view)
        {
            for (var v = view; v != null; v = v.Parent as View)
            {
                if (v.Clickable && !v.Enabled)
                    return "disabled";
                if (v.Clickable)
                {
                    v.PerformClick();
                    return null;
                }
                if (v.Parent is AdapterView list)
                    return Pick(list, list.GetPositionForView(v));
            }
            view.PerformClick();
            return null;
        }

        // Taps the middle of the word (or words, a link) in the text, found through the text's layout.
        static string TapWord(TextView view, string word)
        {
            var match = Regex.Match(view.Text, $@"\b{Regex.Escape(word)}\b");
            var at = match.Success ? match.Index : view.Text.IndexOf(word, StringComparison.OrdinalIgnoreCase);
            if (at < 0 || view.Layout == null)
                return "no word " + word;
            var line = view.Layout.GetLineForOffset(at += word.Length / 2);
            return Tap(view, view.TotalPaddingLeft + view.Layout.GetPrimaryHorizontal(at) + 1, view.TotalPaddingTop + (view.Layout.GetLineTop(line) + view.Layout.GetLineBottom(line)) / 2f);
        }

        // Taps the keys of the app's keyboard with these labels: the whole text as one label ("Give up"), else each word in turn ("w i n").
        static string Keys(string labels)
        {
            var whole = Host.Run(() => Key(labels).key != null);
            foreach (var label in whole ? new[] {labels} : labels.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries))
            {
                Host.WaitIdle();
                var answer = Host.Run(() => Key(label) is (CustomKeyboard keyboard, Android.InputMethodServices.Keyboard.Key key)
                    ? Tap(keyboard, keyboard.PaddingLeft + key.X + key.Width / 2f, keyboard.PaddingTop + key.Y + key.Height / 2f) : "no key " + label);
                if (answer != null)
                    return answer;
            }
            return null;
        }

        // The app's keyboard (the practice's) in the windows a tap reaches, and its key with this label, or with this code
        // where the key shows an icon ("67" the delete key, "32" the space).
        static (CustomKeyboard keyboard, Android.InputMethodServices.Keyboard.Key key) Key(string label)
        {
            var keyboard = Windows().SelectMany(Visible).OfType<CustomKeyboard>().FirstOrDefault();
            return (keyboard, keyboard?.GetKeyboard()?.Keys.FirstOrDefault(k => string.Equals(k.Label?.ToString(), label, StringComparison.OrdinalIgnoreCase)
                                                                                 || k.Label == null && int.TryParse(label, out var code) && k.Codes.Contains(code)));
        }

        static string Pick(View view, int position)
        {
            switch (view)
            {
                case AdapterView list when position >= 0 && position < list.Count:
                    list.PerformItemClick(list.GetChildAt(position - list.FirstVisiblePosition), position, list.GetItemIdAtPosition(position));
                    return null;
                case RecyclerView recycler when recycler.FindViewHolderForAdapterPosition(position)?.ItemView is View item:
                    item.PerformClick();
                    return null;
                case Android.Support.Design.Widget.TabLayout tabs when position >= 0 && position < tabs.TabCount:
                    tabs.GetTabAt(position).Select();
                    return null;
                default:
                    return "no item " + position;
            }
        }
    }
}
