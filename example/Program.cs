// The device's part: starts the app in the host stand-in (its [Application] and launcher activity),
// prints the screen as text after every step and reads the user's taps from standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Views;
using Android.Widget;
using RecyclerView = Android.Support.V7.Widget.RecyclerView;

namespace Example
{
    public static class Program
    {
        const string Help = "? commands: tap <id[#n]|text> | type <id[#n]> <text> | enter <id> | pick <id> <position> | gallery <file> | back | alarms | wait | quit";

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

        // The windows on screen, the top one first: dialogs (newest first), popups, the activity.
        static IEnumerable<View> Windows()
        {
            foreach (var dialog in Host.Dialogs.Reverse())
                yield return dialog.Window.DecorView;
            foreach (var popup in Popups().Reverse())
                yield return popup.ContentView;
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

        // By id name, else by the exact text, else by a text containing the key; the top window first.
        static bool Find(string key, out View found)
        {
            foreach (var window in Windows())
            {
                var views = Visible(window).ToList();
                var nth = key.LastIndexOf('#') is var at && at > 0 && int.TryParse(key.Substring(at + 1), out var n) ? n : 1;  // "edit_text#2": the 2nd of that id
                var name = nth > 1 ? key.Substring(0, key.LastIndexOf('#')) : key;
                found = views.Where(v => IdNames.TryGetValue(v.Id, out var id) && id == name).Skip(nth - 1).FirstOrDefault()
                        ?? views.FirstOrDefault(v => (v as TextView)?.Text == key)
                        ?? views.FirstOrDefault(v => (v as TextView)?.Text?.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0);
                if (found != null)
                    return true;
            }
            found = null;
            return false;
        }

        // A tap goes to the view or the nearest ancestor that takes clicks; an item of a list view is clicked as an item.
        static string Tap(View view)
        {
            if (!(view is ViewGroup) && !view.Clickable && Touch(view))
                return null;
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

        // A finger's down and up on a view that takes touches itself (a touch listener); true if it took the down.
        static bool Touch(View view)
        {
            var time = Android.OS.SystemClock.UptimeMillis();
            if (!view.DispatchTouchEvent(MotionEvent.Obtain(time, time, MotionEventActions.Down, 0, 0, 0)))
                return false;
            view.DispatchTouchEvent(MotionEvent.Obtain(time, time + 50, MotionEventActions.Up, 0, 0, 0));
            return true;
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
