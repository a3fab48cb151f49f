// Stand-in for Xamarin.Android (Mono.Android): Android.Text. Plain: spanned text works as on Android (spans move with
// edits by their POINT/MARK flags, text watchers and span watchers attached as spans are told of changes, input filters
// run on edits, the selection is a pair of spans); Html.FromHtml reads the simple tags; Layout breaks lines by '\n' and
// width with a fixed-pitch measure (Paint.MeasureText), as nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Android.Graphics;
using Android.Runtime;
using Android.Text.Style;
using Android.Views;
using Java.Lang;

namespace Android.Text
{
    [Flags]
    public enum SpanTypes
    {
        MarkMark = 17, MarkPoint = 18, PointMark = 33, PointPoint = 34, Paragraph = 51, PointMarkMask = 51,
        InclusiveExclusive = 17, InclusiveInclusive = 18, ExclusiveExclusive = 33, ExclusiveInclusive = 34,
        Composing = 256, Intermediate = 512, UserShift = 24, User = -16777216, PriorityShift = 16, Priority = 16711680,
    }

    [Flags]
    public enum InputTypes
    {
        Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4, MaskClass = 15,
        TextFlagCapCharacters = 4096, TextFlagCapWords = 8192, TextFlagCapSentences = 16384, TextFlagAutoCorrect = 32768,
        TextFlagAutoComplete = 65536, TextFlagMultiLine = 131072, TextFlagImeMultiLine = 262144, TextFlagNoSuggestions = 524288,
        TextVariationNormal = 0, TextVariationUri = 16, TextVariationEmailAddress = 32, TextVariationEmailSubject = 48,
        TextVariationShortMessage = 64, TextVariationLongMessage = 80, TextVariationPersonName = 96, TextVariationPostalAddress = 112,
        TextVariationPassword = 128, TextVariationVisiblePassword = 144, TextVariationWebEditText = 160, TextVariationFilter = 176,
        TextVariationPhonetic = 192, TextVariationWebEmailAddress = 208, TextVariationWebPassword = 224,
        NumberFlagSigned = 4096, NumberFlagDecimal = 8192, NumberVariationNormal = 0, NumberVariationPassword = 16,
        DatetimeVariationNormal = 0, DatetimeVariationDate = 16, DatetimeVariationTime = 32, MaskVariation = 4080, MaskFlags = 16773120,
    }

    [Flags] public enum FromHtmlOptions { ModeLegacy = 0, ModeCompact = 63, SeparatorLineBreakParagraph = 1, SeparatorLineBreakHeading = 2, SeparatorLineBreakListItem = 4, SeparatorLineBreakList = 8, SeparatorLineBreakDiv = 16, SeparatorLineBreakBlockquote = 32, OptionUseCssColors = 256 }

    public interface ISpanned : ICharSequence
    {
        Java.Lang.Object[] GetSpans(int start, int end, Class type);
        int GetSpanStart(Java.Lang.Object tag);
        int GetSpanEnd(Java.Lang.Object tag);
        SpanTypes GetSpanFlags(Java.Lang.Object tag);
        int NextSpanTransition(int start, int limit, Class type);
    }

    public interface ISpannable : ISpanned
    {
        void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);
        void RemoveSpan(Java.Lang.Object what);
    }

    public interface IEditable : ISpannable
    {
        IEditable Append(ICharSequence text);
        IEditable Append(ICharSequence text, int start, int end);
        IEditable Append(char text);
        IEditable Insert(int where, ICharSequence text);
        IEditable Insert(int where, ICharSequence text, int start, int end);
        IEditable Delete(int st, int en);
        IEditable Replace(int st, int en, ICharSequence source);
        IEditable Replace(int st, int en, ICharSequence text, int start, int end);
        void Clear();
        void ClearSpans();
        IInputFilter[] GetFilters();
        void SetFilters(IInputFilter[] filters);
    }

    public static class IEditableExtensions
    {
        static ICharSequence J(string s) => new Java.Lang.String(s ?? "");
        public static IEditable Append(this IEditable self, string text) => self.Append(J(text));
        public static IEditable Append(this IEditable self, string text, int start, int end) => self.Append(J(text), start, end);
        public static IEditable Insert(this IEditable self, int where, string text) => self.Insert(where, J(text));
        public static IEditable Insert(this IEditable self, int where, string text, int start, int end) => self.Insert(where, J(text), start, end);
        public static IEditable Replace(this IEditable self, int st, int en, string text) => self.Replace(st, en, J(text));
        public static IEditable Replace(this IEditable self, int st, int en, string text, int start, int end) => self.Replace(st, en, J(text), start, end);
    }

    public interface IInputFilter : IJavaObject, IDisposable
    {
        ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max) { Max = max; }
        public int Max { get; }
        public virtual ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            int keep = Max - (dest.Length() - (dend - dstart));
            if (keep <= 0) return new Java.Lang.String("");
            if (keep >= end - start) return null;
            keep += start;
            if (char.IsHighSurrogate(source.CharAt(keep - 1))) { --keep; if (keep == start) return new Java.Lang.String(""); }
            return source.SubSequenceFormatted(start, keep);
        }
    }

    public class InputFilterAllCaps : Java.Lang.Object, IInputFilter
    {
        public virtual ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            var s = source.ToString().Substring(start, end - start);
            var upper = s.ToUpperInvariant();
            // The upper-cased text comes back plain and drops the source's spans, where Android
            // copies them over.
            return upper == s ? null : new Java.Lang.String(upper);
        }
    }

    public interface INoCopySpan : IJavaObject, IDisposable { }
    public interface ITextWatcher : INoCopySpan
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(ICharSequence s, int start, int count, int after);
        void OnTextChanged(ICharSequence s, int start, int before, int count);
    }
    public interface ISpanWatcher : INoCopySpan
    {
        void OnSpanAdded(ISpannable text, Java.Lang.Object what, int start, int end);
        void OnSpanChanged(ISpannable text, Java.Lang.Object what, int ostart, int oend, int nstart, int nend);
        void OnSpanRemoved(ISpannable text, Java.Lang.Object what, int start, int end);
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount) { Text = text; Start = start; BeforeCount = beforeCount; AfterCount = afterCount; }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }

    // The span table shared by the spanned text classes (android.text.SpannableStringInternal / SpannableStringBuilder).
    internal sealed class SpanTable
    {
        internal sealed class Span { public Java.Lang.Object What; public int Start, End; public SpanTypes Flags; public int Order; }
        readonly List<Span> spans = new List<Span>();
        int order;
        public IEnumerable<Span> All => spans;
        public int Count => spans.Count;
        public Span Find(Java.Lang.Object what) => what == null ? null : spans.FirstOrDefault(s => ReferenceEquals(s.What, what));
        public static void Check(int start, int end, int length)
        {
            if (start < 0 || end > length || start > end) throw new IndexOutOfBoundsException("setSpan (" + start + " ... " + end + ") " + (start > end ? "has end before start" : "ends beyond length " + length));
        }
        // Returns (old start, old end) when the span moved, or null when it is new.
        public Tuple<int, int> Set(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            var s = Find(what);
            if (s != null) { var old = Tuple.Create(s.Start, s.End); s.Start = start; s.End = end; s.Flags = flags; return old; }
            spans.Add(new Span { What = what, Start = start, End = end, Flags = flags, Order = order++ });
            return null;
        }
        public Span Remove(Java.Lang.Object what) { var s = Find(what); if (s != null) spans.Remove(s); return s; }
        public void Clear() => spans.Clear();
        public Java.Lang.Object[] Get(int queryStart, int queryEnd, Class kind)
        {
            var found = new List<Span>();
            foreach (var s in spans)
            {
                if (s.Start > queryEnd || s.End < queryStart) continue;
                if (s.Start != s.End && queryStart != queryEnd && (s.Start == queryEnd || s.End == queryStart)) continue;
                if (kind != null && kind.Type != typeof(Java.Lang.Object) && !kind.Type.IsInstanceOfType(s.What)) continue;
                found.Add(s);
            }
            // Higher priority first, then in insertion order, as Android returns them.
            return found.OrderByDescending(s => (int)(s.Flags & SpanTypes.Priority)).ThenBy(s => s.Order).Select(s => s.What).ToArray();
        }
        public int NextTransition(int start, int limit, Class kind)
        {
            foreach (var s in spans)
            {
                if (kind != null && kind.Type != typeof(Java.Lang.Object) && !kind.Type.IsInstanceOfType(s.What)) continue;
                if (s.Start > start && s.Start < limit) limit = s.Start;
                if (s.End > start && s.End < limit) limit = s.End;
            }
            return limit;
        }
        public void CopyFrom(ICharSequence source, int start, int end, int destOffset)
        {
            if (!(source is ISpanned sp)) return;
            foreach (var what in sp.GetSpans(start, end, null))
            {
                if (what is INoCopySpan) continue;
                int st = sp.GetSpanStart(what), en = sp.GetSpanEnd(what);
                if (st < start) st = start;
                if (en > end) en = end;
                Set(what, st - start + destOffset, en - start + destOffset, sp.GetSpanFlags(what));
            }
        }
        // Moves every span for the replacement of [st, en) by newLen characters, by its POINT / MARK flags.
        public List<Span> Adjust(int st, int en, int newLen)
        {
            int delta = newLen - (en - st);
            var removed = new List<Span>();
            foreach (var s in spans.ToArray())
            {
                bool wasEmpty = s.Start == s.End;
                int startFlag = ((int)s.Flags & 0x30) >> 4, endFlag = (int)s.Flags & 0x03;
                s.Start = Move(s.Start, startFlag == 2, st, en, newLen, delta);
                s.End = Move(s.End, endFlag == 2, st, en, newLen, delta);
                if (s.End < s.Start) s.End = s.Start;
                if (!wasEmpty && s.Start == s.End && (s.Flags & SpanTypes.PointMarkMask) == SpanTypes.ExclusiveExclusive) { spans.Remove(s); removed.Add(s); }
            }
            return removed;
        }
        static int Move(int p, bool isPoint, int st, int en, int newLen, int delta)
        {
            if (p < st) return p;
            if (p > en) return p + delta;
            if (st == en) return isPoint ? st + newLen : st;
            if (p == st) return st;
            return isPoint ? st + newLen : st;
        }
    }

    public abstract class SpannableStringInternal : Java.Lang.Object, ICharSequence
    {
        internal readonly string text;
        internal readonly SpanTable table = new SpanTable();
        internal SpannableStringInternal(ICharSequence source, int start, int end)
        {
            // A null source gives empty text here, where Android throws.
            text = source?.ToString().Substring(start, end - start) ?? "";
            table.CopyFrom(source, start, end, 0);
        }
        public char CharAt(int index) => text[index];
        public int Length() => text.Length;
        public abstract ICharSequence SubSequenceFormatted(int start, int end);
        public override string ToString() => text;
        public IEnumerator<char> GetEnumerator() => text.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => text.GetEnumerator();
        public virtual Java.Lang.Object[] GetSpans(int start, int end, Class type) => table.Get(start, end, type);
        public virtual int GetSpanStart(Java.Lang.Object what) => table.Find(what)?.Start ?? -1;
        public virtual int GetSpanEnd(Java.Lang.Object what) => table.Find(what)?.End ?? -1;
        public virtual SpanTypes GetSpanFlags(Java.Lang.Object what) => table.Find(what)?.Flags ?? 0;
        public virtual int NextSpanTransition(int start, int limit, Class type) => table.NextTransition(start, limit, type);
        /// <summary>
        /// Equal when the text matches, with spans ignored, unlike Android, which also compares
        /// every span with its range and flags and accepts any Spanned of the same text.
        /// </summary>
        public override bool Equals(object obj) => obj is SpannableStringInternal o && o.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }

    public sealed class SpannedString : SpannableStringInternal, ISpanned
    {
        public SpannedString(ICharSequence source) : base(source, 0, source?.Length() ?? 0) { }
        public SpannedString(string source) : this((ICharSequence)new Java.Lang.String(source)) { }
        SpannedString(ICharSequence source, int start, int end) : base(source, start, end) { }
        public override ICharSequence SubSequenceFormatted(int start, int end) => new SpannedString(this, start, end);
        public static SpannedString ValueOf(ICharSequence source) => source as SpannedString ?? new SpannedString(source);
    }

    public class SpannableString : SpannableStringInternal, ISpannable
    {
        public SpannableString(ICharSequence source) : base(source, 0, source?.Length() ?? 0) { }
        public SpannableString(string source) : this((ICharSequence)new Java.Lang.String(source)) { }
        SpannableString(ICharSequence source, int start, int end) : base(source, start, end) { }
        public override ICharSequence SubSequenceFormatted(int start, int end) => new SpannableString(this, start, end);
        public static SpannableString ValueOf(ICharSequence source) => source as SpannableString ?? new SpannableString(source);
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            // Only the range is checked, unlike Android, which also throws when a Paragraph span
            // does not start and end at a paragraph boundary.
            SpanTable.Check(start, end, text.Length);
            var old = table.Set(what, start, end, flags);
            foreach (var w in table.Get(System.Math.Min(start, old?.Item1 ?? start), System.Math.Max(end, old?.Item2 ?? end), Class.FromType(typeof(ISpanWatcher))).Cast<ISpanWatcher>().ToArray())
                if (old == null) w.OnSpanAdded(this, what, start, end); else w.OnSpanChanged(this, what, old.Item1, old.Item2, start, end);
        }
        public void RemoveSpan(Java.Lang.Object what)
        {
            var s = table.Remove(what);
            if (s != null) foreach (var w in table.Get(s.Start, s.End, Class.FromType(typeof(ISpanWatcher))).Cast<ISpanWatcher>().ToArray()) w.OnSpanRemoved(this, what, s.Start, s.End);
        }
    }

    public class SpannableStringBuilder : Java.Lang.Object, IEditable
    {
        readonly StringBuilder text = new StringBuilder();
        readonly SpanTable table = new SpanTable();
        IInputFilter[] filters = new IInputFilter[0];
        public SpannableStringBuilder() { }
        public SpannableStringBuilder(ICharSequence text) : this(text, 0, text?.Length() ?? 0) { }
        public SpannableStringBuilder(string text) : this((ICharSequence)new Java.Lang.String(text ?? "")) { }
        public SpannableStringBuilder(ICharSequence text, int start, int end)
        {
            // A null source leaves the builder empty, where Android throws.
            if (text == null) return;
            this.text.Append(text.ToString(), start, end - start);
            table.CopyFrom(text, start, end, 0);
        }
        public static SpannableStringBuilder ValueOf(ICharSequence source) => source as SpannableStringBuilder ?? new SpannableStringBuilder(source);

        public char CharAt(int index) => text[index];
        public int Length() => text.Length;
        public ICharSequence SubSequenceFormatted(int start, int end) => new SpannableStringBuilder(this, start, end);
        public string SubSequence(int start, int end) => text.ToString(start, end - start);
        public override string ToString() => text.ToString();
        public IEnumerator<char> GetEnumerator() => text.ToString().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void GetChars(int start, int end, char[] dest, int destoff) => text.CopyTo(start, dest, destoff, end - start);

        public virtual Java.Lang.Object[] GetSpans(int queryStart, int queryEnd, Class kind) => table.Get(queryStart, queryEnd, kind);
        public int GetSpanStart(Java.Lang.Object what) => table.Find(what)?.Start ?? -1;
        public int GetSpanEnd(Java.Lang.Object what) => table.Find(what)?.End ?? -1;
        public SpanTypes GetSpanFlags(Java.Lang.Object what) => table.Find(what)?.Flags ?? 0;
        public int NextSpanTransition(int start, int limit, Class kind) => table.NextTransition(start, limit, kind);
        ISpanWatcher[] SpanWatchers(int start, int end) => table.Get(start, end, Class.FromType(typeof(ISpanWatcher))).Cast<ISpanWatcher>().ToArray();
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            // As in SpannableString, Paragraph spans are not held to paragraph boundaries here,
            // unlike Android.
            SpanTable.Check(start, end, text.Length);
            var old = table.Set(what, start, end, flags);
            foreach (var w in SpanWatchers(System.Math.Min(start, old?.Item1 ?? start), System.Math.Max(end, old?.Item2 ?? end)))
                if (old == null) w.OnSpanAdded(this, what, start, end); else if (old.Item1 != start || old.Item2 != end) w.OnSpanChanged(this, what, old.Item1, old.Item2, start, end);
        }
        public void RemoveSpan(Java.Lang.Object what)
        {
            var s = table.Remove(what);
            if (s != null) foreach (var w in SpanWatchers(s.Start, s.End)) w.OnSpanRemoved(this, what, s.Start, s.End);
        }
        public void ClearSpans() { foreach (var s in table.All.ToArray()) RemoveSpan(s.What); }
        public IInputFilter[] GetFilters() => filters;
        public void SetFilters(IInputFilter[] filters) { this.filters = filters ?? throw new IllegalArgumentException(); }

        public SpannableStringBuilder Replace(int start, int end, ICharSequence tb) => Replace(start, end, tb, 0, tb?.Length() ?? 0);
        public SpannableStringBuilder Replace(int start, int end, ICharSequence tb, int tbstart, int tbend)
        {
            if (start < 0 || end > text.Length || start > end) throw new IndexOutOfBoundsException("replace (" + start + " ... " + end + ") on " + text.Length);
            tb = tb ?? new Java.Lang.String("");
            foreach (var f in filters)
            {
                var repl = f.FilterFormatted(tb, tbstart, tbend, this, start, end);
                if (repl != null) { tb = repl; tbstart = 0; tbend = repl.Length(); }
            }
            int origLen = end - start, newLen = tbend - tbstart;
            if (origLen == 0 && newLen == 0) return this;
            var watchers = table.Get(start, start + origLen, Class.FromType(typeof(ITextWatcher))).Cast<ITextWatcher>().ToArray();
            foreach (var w in watchers) w.BeforeTextChanged(this, start, origLen, newLen);
            var selection = new[] { Selection.SelectionStart, Selection.SelectionEnd }.Select(m => table.Find(m)).Select(s => s == null ? null : Tuple.Create(s.Start, s.End)).ToArray();
            text.Remove(start, origLen);
            text.Insert(start, tb.ToString().Substring(tbstart, newLen));
            var removed = table.Adjust(start, end, newLen);
            table.CopyFrom(tb, tbstart, tbend, start);
            // Span watchers hear here only of spans the edit removed, and below only of moved
            // selection markers. Android also tells them of every other span the edit moved and of
            // spans copied in from the new text.
            foreach (var s in removed) foreach (var w in SpanWatchers(s.Start, s.End)) w.OnSpanRemoved(this, s.What, s.Start, s.End);
            foreach (var w in watchers) w.OnTextChanged(this, start, origLen, newLen);
            foreach (var w in watchers) w.AfterTextChanged(this);
            // Selection moved by the edit: tell the span watchers (TextView.OnSelectionChanged).
            var markers = new[] { Selection.SelectionStart, Selection.SelectionEnd };
            for (int i = 0; i < 2; i++)
            {
                var s = table.Find(markers[i]);
                if (s != null && selection[i] != null && selection[i].Item1 != s.Start)
                    foreach (var w in SpanWatchers(0, text.Length)) w.OnSpanChanged(this, markers[i], selection[i].Item1, selection[i].Item2, s.Start, s.End);
            }
            return this;
        }
        public SpannableStringBuilder Insert(int where, ICharSequence tb) => Replace(where, where, tb, 0, tb?.Length() ?? 0);
        public SpannableStringBuilder Insert(int where, ICharSequence tb, int start, int end) => Replace(where, where, tb, start, end);
        public SpannableStringBuilder Insert(int where, string tb) => Insert(where, (ICharSequence)new Java.Lang.String(tb ?? ""));
        public SpannableStringBuilder Delete(int start, int end) => Replace(start, end, (ICharSequence)new Java.Lang.String(""), 0, 0);
        public SpannableStringBuilder Append(ICharSequence text) => Replace(this.text.Length, this.text.Length, text, 0, text?.Length() ?? 0);
        public SpannableStringBuilder Append(ICharSequence text, int start, int end) => Replace(this.text.Length, this.text.Length, text, start, end);
        public SpannableStringBuilder Append(ICharSequence text, Java.Lang.Object what, SpanTypes flags)
        {
            int start = Length();
            Append(text);
            SetSpan(what, start, Length(), flags);
            return this;
        }
        public SpannableStringBuilder Append(char text) => Append((ICharSequence)new Java.Lang.String(text.ToString()));
        public SpannableStringBuilder Append(string text) => Append((ICharSequence)new Java.Lang.String(text ?? ""));
        public SpannableStringBuilder Append(string text, int start, int end) => Append((ICharSequence)new Java.Lang.String(text ?? ""), start, end);
        public void Clear() => Replace(0, Length(), (ICharSequence)new Java.Lang.String(""), 0, 0);
        public SpannableStringBuilder Replace(int start, int end, string tb) => Replace(start, end, (ICharSequence)new Java.Lang.String(tb ?? ""));

        IEditable IEditable.Append(ICharSequence text) => Append(text);
        IEditable IEditable.Append(ICharSequence text, int start, int end) => Append(text, start, end);
        IEditable IEditable.Append(char text) => Append(text);
        IEditable IEditable.Insert(int where, ICharSequence text) => Insert(where, text);
        IEditable IEditable.Insert(int where, ICharSequence text, int start, int end) => Insert(where, text, start, end);
        IEditable IEditable.Delete(int st, int en) => Delete(st, en);
        IEditable IEditable.Replace(int st, int en, ICharSequence source) => Replace(st, en, source);
        IEditable IEditable.Replace(int st, int en, ICharSequence text, int start, int end) => Replace(st, en, text, start, end);
        /// <summary>
        /// Text only, spans not compared, unlike Android.
        /// </summary>
        public override bool Equals(object obj) => obj is SpannableStringBuilder o && o.text.ToString() == text.ToString();
        public override int GetHashCode() => text.ToString().GetHashCode();
    }

    public static class Selection
    {
        sealed class Marker : Java.Lang.Object, INoCopySpan { readonly string name; public Marker(string name) { this.name = name; } public override string ToString() => name; }
        public static Java.Lang.Object SelectionStart { get; } = new Marker("SELECTION_START");
        public static Java.Lang.Object SelectionEnd { get; } = new Marker("SELECTION_END");
        public static int GetSelectionStart(ICharSequence text) => text is ISpanned s ? s.GetSpanStart(SelectionStart) : -1;
        public static int GetSelectionEnd(ICharSequence text) => text is ISpanned s ? s.GetSpanStart(SelectionEnd) : -1;
        public static void SetSelection(ISpannable text, int start, int stop)
        {
            int len = text.Length();
            // As on Android, the range is checked only where the selection moves (setSpan's check): an unchanged one, even none (-1), stays.
            if (GetSelectionStart(text) != start || GetSelectionEnd(text) != stop)
            {
                if (start < 0 || start > len || stop < 0 || stop > len) throw new IndexOutOfBoundsException("setSelection (" + start + " ... " + stop + ") out of range of length " + len);
                text.SetSpan(SelectionStart, start, start, SpanTypes.PointPoint | SpanTypes.Intermediate);
                text.SetSpan(SelectionEnd, stop, stop, SpanTypes.PointPoint);
            }
        }
        public static void SetSelection(ISpannable text, int index) => SetSelection(text, index, index);
        public static void SelectAll(ISpannable text) => SetSelection(text, 0, text.Length());
        public static void ExtendSelection(ISpannable text, int index) { if (text.GetSpanStart(SelectionEnd) != index) text.SetSpan(SelectionEnd, index, index, SpanTypes.PointPoint); }
        public static void RemoveSelection(ISpannable text) { text.RemoveSpan(SelectionStart); text.RemoveSpan(SelectionEnd); }
    }

    public static class TextUtils
    {
        public static bool IsEmpty(string str) => string.IsNullOrEmpty(str);
        public static bool IsEmpty(ICharSequence str) => str == null || str.Length() == 0;
        public static bool Equals(string a, string b) => a == b;
        /// <summary>
        /// Null gives false here, where Android throws.
        /// </summary>
        public static bool IsDigitsOnly(string str) => str != null && str.All(char.IsDigit);
        public static string Join(string delimiter, IEnumerable<object> tokens) => string.Join(delimiter, tokens);
        public static string Join(string delimiter, System.Collections.IEnumerable tokens) => string.Join(delimiter, tokens.Cast<object>());
        public static string[] Split(string text, string expression) => text.Length == 0 ? new string[0] : Regex.Split(text, expression);
        /// <summary>
        /// WebUtility also writes characters from U+00A0 to U+00FF as numeric references, where
        /// Android encodes only &lt; &gt; &amp; ' and ".
        /// </summary>
        public static string HtmlEncode(string s) => System.Net.WebUtility.HtmlEncode(s);
        /// <summary>
        /// Trims Unicode white space and gives 0 for null, unlike Android, which trims every
        /// character up to ' ', control characters included, and throws on null.
        /// </summary>
        public static int GetTrimmedLength(string s) => s?.Trim().Length ?? 0;
        public static ICharSequence ConcatFormatted(params ICharSequence[] text)
        {
            if (text.Length == 0) return new Java.Lang.String("");
            if (text.Length == 1) return text[0];
            bool spanned = text.Any(t => t is ISpanned);
            if (!spanned) return new Java.Lang.String(string.Concat(text.Select(t => t?.ToString() ?? "null")));
            var sb = new SpannableStringBuilder();
            foreach (var t in text) sb.Append(t ?? new Java.Lang.String("null"));
            return new SpannedString(sb);
        }
        public static string Concat(params ICharSequence[] text) => ConcatFormatted(text)?.ToString();
        /// <summary>
        /// The where argument is not read: text is always cut at the end and returned without
        /// spans, unlike Android, which cuts where asked and keeps spans.
        /// </summary>
        public static ICharSequence EllipsizeFormatted(ICharSequence text, TextPaint p, float avail, TruncateAt where)
        {
            if (text == null || p.MeasureText(text, 0, text.Length()) <= avail) return text;
            var s = text.ToString();
            int n = s.Length;
            while (n > 0 && p.MeasureText(s.Substring(0, n) + "\u2026") > avail) n--;
            return new Java.Lang.String(s.Substring(0, n) + "\u2026");
        }

        public sealed class TruncateAt : Java.Lang.Object
        {
            readonly string name; TruncateAt(string name) { this.name = name; } public override string ToString() => name;
            public static readonly TruncateAt Start = new TruncateAt("START"), Middle = new TruncateAt("MIDDLE"), End = new TruncateAt("END"), Marquee = new TruncateAt("MARQUEE");
        }
    }

    public static class Html
    {
        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);
        /// <summary>
        /// The flags are not read, so every mode parses as legacy, unlike Android, where compact
        /// mode separates blocks with a single line break.
        /// </summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var sb = new SpannableStringBuilder();
            var open = new Stack<Tuple<string, int, string>>();
            foreach (Match m in Regex.Matches(source ?? "", @"<(/?)([a-zA-Z0-9]+)([^>]*)>|([^<]+)|<"))
            {
                if (m.Groups[4].Success || m.Value == "<") { AppendText(sb, m.Groups[4].Success ? m.Groups[4].Value : "<"); continue; }
                bool closing = m.Groups[1].Value == "/";
                string tag = m.Groups[2].Value.ToLowerInvariant(), attrs = m.Groups[3].Value;
                bool selfClosing = attrs.TrimEnd().EndsWith("/");
                if (tag == "br") { sb.Append("\n"); continue; }
                if (tag == "p" || tag == "div" || (tag.Length == 2 && tag[0] == 'h' && char.IsDigit(tag[1])) || tag == "li" || tag == "ul" || tag == "blockquote")
                {
                    if (sb.Length() > 0 && sb.CharAt(sb.Length() - 1) != '\n') sb.Append("\n");
                    if (tag == "p" && closing) sb.Append("\n");
                }
                if (selfClosing) continue;
                if (!closing) { open.Push(Tuple.Create(tag, sb.Length(), attrs)); continue; }
                var items = open.ToArray();
                int idx = Array.FindIndex(items, t => t.Item1 == tag);
                if (idx < 0) continue;
                for (int i = 0; i <= idx; i++) { var t = open.Pop(); if (i == idx) ApplySpan(sb, t.Item1, t.Item2, t.Item3); }
            }
            // Returns an immutable SpannedString, where Android returns the SpannableStringBuilder
            // itself, so a cast of the result to a spannable type works there but not here.
            return new SpannedString(sb);
        }
        static void AppendText(SpannableStringBuilder sb, string raw)
        {
            var s = Regex.Replace(raw, @"&#[xX]([0-9a-fA-F]+);?", m => char.ConvertFromUtf32(Convert.ToInt32(m.Groups[1].Value, 16)));
            s = Regex.Replace(s, @"&#(\d+);?", m => char.ConvertFromUtf32(int.Parse(m.Groups[1].Value)));
            s = Regex.Replace(s, @"[ \t\r\n]+", " ");
            s = System.Net.WebUtility.HtmlDecode(s);
            if (s.StartsWith(" ") && (sb.Length() == 0 || sb.CharAt(sb.Length() - 1) == ' ' || sb.CharAt(sb.Length() - 1) == '\n')) s = s.Substring(1);
            if (s.Length > 0) sb.Append(s);
        }
        static void ApplySpan(SpannableStringBuilder sb, string tag, int start, string attrs)
        {
            int end = sb.Length();
            if (end == start) return;
            Java.Lang.Object span = null;
            // Tags not listed add no span: h1 to h6 get no size or bold span, blockquote no quote
            // span, tt no monospace span and img no image, all of which Android adds.
            switch (tag)
            {
                case "b": case "strong": span = new StyleSpan(TypefaceStyle.Bold); break;
                case "i": case "em": case "cite": case "dfn": span = new StyleSpan(TypefaceStyle.Italic); break;
                case "u": span = new UnderlineSpan(); break;
                case "s": case "strike": case "del": span = new StrikethroughSpan(); break;
                case "big": span = new RelativeSizeSpan(1.25f); break;
                case "small": span = new RelativeSizeSpan(0.8f); break;
                case "sup": span = new SuperscriptSpan(); break;
                case "sub": span = new SubscriptSpan(); break;
                case "font":
                    var c = Regex.Match(attrs, @"color\s*=\s*[""']?([^""'\s>]+)", RegexOptions.IgnoreCase);
                    if (c.Success) { try { span = new ForegroundColorSpan(Color.ParseColor(c.Groups[1].Value)); } catch (ArgumentException) { } }
                    break;
                case "a":
                    var h = Regex.Match(attrs, @"href\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
                    if (h.Success) span = new URLSpan(h.Groups[1].Value);
                    break;
            }
            if (span != null) sb.SetSpan(span, start, end, SpanTypes.ExclusiveExclusive);
        }
    }

    public class TextPaint : Paint
    {
        public TextPaint() { }
        public TextPaint(PaintFlags flags) : base(flags) { }
        public TextPaint(Paint p) : base(p) { }
        public int BgColor { get; set; }
        public int BaselineShift { get; set; }
        /// <summary>
        /// Starts opaque blue here. On Android the field starts at 0, and TextView sets it from the
        /// theme.
        /// </summary>
        public int LinkColor { get; set; } = unchecked((int)0xff0000ff);
        public int[] DrawableState { get; set; }
        public float Density { get; set; } = 1f;
        public float UnderlineThickness { get; set; }
        public void Set(TextPaint tp) { base.Set(tp); BgColor = tp.BgColor; BaselineShift = tp.BaselineShift; LinkColor = tp.LinkColor; DrawableState = tp.DrawableState; Density = tp.Density; }
    }

    // Text layout with a fixed-pitch measure: lines break at '\n' and where the text no longer fits the width.
    public abstract class Layout : Java.Lang.Object
    {
        readonly List<int> lineStarts = new List<int> { 0 };
        readonly float spacingMult, spacingAdd;
        protected Layout(ICharSequence text, TextPaint paint, int width, Alignment align, float spacingMult, float spacingAdd)
        {
            TextFormatted = text ?? new Java.Lang.String("");
            Paint = paint ?? new TextPaint();
            Width = width; Alignment_ = align ?? Alignment.AlignNormal;
            this.spacingMult = spacingMult; this.spacingAdd = spacingAdd;
            Break();
        }
        void Break()
        {
            var s = TextFormatted.ToString();
            int lineStart = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\n') { lineStart = i + 1; lineStarts.Add(lineStart); continue; }
                if (Width > 0 && i > lineStart && Paint.MeasureText(s, lineStart, i + 1) > Width)
                {
                    int brk = s.LastIndexOf(' ', i, i - lineStart);
                    lineStart = brk > lineStart ? brk + 1 : i;
                    lineStarts.Add(lineStart);
                }
            }
        }
        public ICharSequence TextFormatted { get; }
        public string Text => TextFormatted.ToString();
        public TextPaint Paint { get; }
        public int Width { get; }
        Alignment Alignment_;
        public Alignment GetAlignment() => Alignment_;
        public float SpacingMultiplier => spacingMult;
        public float SpacingAdd => spacingAdd;
        public virtual int LineCount => lineStarts.Count;
        /// <summary>
        /// A multiplier of 0 is taken as 1 here, where Android scales the line height by the
        /// multiplier as given.
        /// </summary>
        int LineHeight => (int)System.Math.Ceiling((Paint.Descent() - Paint.Ascent()) * (spacingMult == 0 ? 1 : spacingMult) + spacingAdd);
        public int Height => LineCount * LineHeight;
        public virtual int GetLineTop(int line) => line * LineHeight;
        public int GetLineBottom(int line) => GetLineTop(line + 1);
        public int GetLineBaseline(int line) => GetLineTop(line) - (int)Paint.Ascent();
        public virtual int GetLineAscent(int line) => (int)Paint.Ascent();
        public virtual int GetLineDescent(int line) => (int)Paint.Descent();
        public virtual int GetLineStart(int line) => line >= lineStarts.Count ? TextFormatted.Length() : lineStarts[line];
        public int GetLineEnd(int line) => GetLineStart(line + 1);
        public int GetLineVisibleEnd(int line) { int e = GetLineEnd(line); var s = Text; while (e > GetLineStart(line) && (s[e - 1] == '\n' || s[e - 1] == ' ')) e--; return e; }
        public virtual int GetEllipsisCount(int line) => 0;
        public virtual int GetEllipsisStart(int line) => 0;
        public int GetLineForOffset(int offset) { int line = 0; while (line + 1 < lineStarts.Count && lineStarts[line + 1] <= offset) line++; return line; }
        public int GetLineForVertical(int vertical) { int line = LineHeight == 0 ? 0 : vertical / LineHeight; return System.Math.Max(0, System.Math.Min(LineCount - 1, line)); }
        public float GetLineWidth(int line) => Paint.MeasureText(Text, GetLineStart(line), GetLineVisibleEnd(line));
        public float GetLineMax(int line) => GetLineWidth(line);
        public float GetLineLeft(int line) => LineOffset(line);
        public float GetLineRight(int line) => LineOffset(line) + GetLineWidth(line);
        float LineOffset(int line) => Alignment_ == Alignment.AlignCenter ? (Width - GetLineWidth(line)) / 2f : Alignment_ == Alignment.AlignOpposite ? Width - GetLineWidth(line) : 0f;
        public float GetPrimaryHorizontal(int offset) { int line = GetLineForOffset(offset); return LineOffset(line) + Paint.MeasureText(Text, GetLineStart(line), offset); }
        public float GetSecondaryHorizontal(int offset) => GetPrimaryHorizontal(offset);
        public int GetOffsetForHorizontal(int line, float horiz)
        {
            int start = GetLineStart(line), end = GetLineVisibleEnd(line);
            float x = horiz - LineOffset(line);
            for (int i = start; i < end; i++)
                if (Paint.MeasureText(Text, start, i + 1) - Paint.MeasureText(Text, i, i + 1) / 2f > x) return i;
            return end;
        }
        public int GetLineBounds(int line, Rect bounds)
        {
            bounds?.Set(0, GetLineTop(line), Width, GetLineBottom(line));
            return GetLineBaseline(line);
        }
        public virtual void Draw(Canvas canvas) { }
        public static float GetDesiredWidth(ICharSequence source, TextPaint paint)
        {
            float max = 0;
            foreach (var line in (source?.ToString() ?? "").Split('\n')) max = System.Math.Max(max, paint.MeasureText(line));
            return max;
        }
        public static float GetDesiredWidth(string source, TextPaint paint) => GetDesiredWidth((ICharSequence)new Java.Lang.String(source ?? ""), paint);

        public sealed class Alignment : Java.Lang.Object
        {
            readonly string name; Alignment(string name) { this.name = name; } public override string ToString() => name;
            public static readonly Alignment AlignNormal = new Alignment("ALIGN_NORMAL"), AlignOpposite = new Alignment("ALIGN_OPPOSITE"), AlignCenter = new Alignment("ALIGN_CENTER");
        }
    }

    public class StaticLayout : Layout
    {
        /// <summary>
        /// includepad is ignored, so no extra padding from the font's top and bottom metrics is
        /// added, as Android adds when it is true.
        /// </summary>
        public StaticLayout(ICharSequence source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad)
            : base(source, paint, width, align, spacingmult, spacingadd) { }
        public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad)
            : base((ICharSequence)new Java.Lang.String(source ?? ""), paint, width, align, spacingmult, spacingadd) { }
    }
}
