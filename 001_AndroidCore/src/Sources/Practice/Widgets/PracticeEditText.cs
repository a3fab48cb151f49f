/*
 * Shows an exercise sentence as editable text with one gap, keeping the text as mStart + gap
 * content + mEnd and letting the user change only the gap. SetModel splits the model's text at
 * InputBegin and InputEnd, fills the empty gap with non-breaking spaces and attaches a touch
 * listener. After that, each text change goes through OnTextChanged, which undoes deletions that
 * reach the fixed parts, pads the gap again and calls RefreshAllSpans to place the underline, bold
 * highlights and give-up icon. OnSelectionChanged keeps the cursor inside the typed answer. The
 * skipNextCheck flag lets the change raised by the control's own rewrites skip detection once.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using SolvoVia.Common;
using static SolvoVia.CoreFeedbackApi.Exercise;
using Android.Content;
using Android.Graphics;
using Color = Android.Graphics.Color;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Content.Res;
using Android.Support.V4.Content.Res;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Views.InputMethods;
using Android.Core.Sources.Practice.CustomEditText;
using Android.Core.Sources.Utils;
using Layout = Android.Text.Layout;
using Exception = Java.Lang.Exception;
using IndexOutOfBoundsException = Java.Lang.IndexOutOfBoundsException;
using Math = System.Math;
using String = System.String;
using Mobile.Core.ViewModel.Practice;
using Mobile.Tools;
using Mobile.Core.Tools.Extentions;
using Resource = Android.Core.Resource;
using Android.Core.Sources.Utils.Extension;

namespace Android.Core.Sources.Practice.Widgets
{
    /// <summary>
    /// Represents an edit text with a single gap to fill in
    /// </summary>
    [JetBrains.Annotations.UsedImplicitly]
    public class PracticeEditText : EditText, Android.Views.ActionMode.ICallback
    {
        /// <summary>
        /// Constant that represents space character
        /// </summary>
        private const string NonBreakingSpace = "\u00A0";

        /// <summary>
        /// Underline span padding constant
        /// </summary>
        private const int UnderlineSpanPadding = 10;

        /// <summary>
        /// This object detects human's behavior in the context
        /// of "answer typing"
        /// </summary>
        private readonly ITypingEventsDetector mTypingEventsDetector = new TypingEventsDetectorImpl();

        /// <summary>
        /// Represents underline span of the practice edit text
        /// </summary>
        private CustomEditText.LetterLineBackgroundSpan mUnderlineSpan;

        /// <summary>
        /// The end part of the text (after the blank)
        /// </summary>
        private string mEnd;

        /// <summary>
        /// The start part of the text (before the blank)
        /// </summary>
        private string mStart;

        /// <summary>
        /// Represents previous text
        /// </summary>
        private Java.Lang.ICharSequence prevText;

        /// <summary>
        /// Causes to skip the check of the next text
        /// </summary>
        private bool skipNextCheck;
        
        /// <summary>
        /// Represents the give-up image span
        /// </summary>
        private CenteredImageSpan mGiveupSpan;

        /// <summary>
        /// Indicates if give-up image has been set
        /// </summary>
        private bool isGiveupSpanSet;

        /// <summary>
        /// Click span triggered on the give-up image touch
        /// </summary>
        private GiveupClickableSpan mGiveupClickSpan;

        /// <summary>
        /// Test practice model that is being shown at the moment
        /// </summary>
        private PracticeViewModel mModel;

        /// <summary>
        /// Current textual answer
        /// </summary>
        private string mAnswer;

        /// <summary>
        /// Returns the length of mStart
        /// </summary>
        private int StartLen => mStart?.Length ?? 0;

        /// <summary>
        /// Returns the length of mEnd
        /// </summary>
        private int EndLen => mEnd?.Length ?? 0;

        /// <summary>
        /// Returns the total text length
        /// </summary>
        private int TextLength => Text?.Length ?? 0;

        /// <summary>
        /// Gets the index of the first possible letter to select/change
        /// Index matters as Length property value
        /// </summary>
        private int InputBeginLocation => mModel?.InputBegin.Location.Pipe(x => 1 + x) ?? 0;

        /// <summary>
        /// Called when the give-up icon is tapped; the icon's image span is removed right after the
        /// call.
        /// </summary>
        public System.Action OnGiveupClick { get; set; }

        /// <summary>
        /// Each constructor calls Init, so the input flags, the underline span and the action-mode
        /// callback are set however the view was created.
        /// </summary>
        protected PracticeEditText(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
            Init();
        }

        public PracticeEditText(Context context) : base(context)
        {
            Init();
        }

        public PracticeEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public PracticeEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        /// <summary>
        /// Disables suggestions and single line mode, creates the underline span
        /// </summary>
        private void Init()
        {
            // Only the no-suggestions flag is set. SetSingleLine(false) lets the sentence wrap,
            // and RefreshUnderlineSpan accounts for wrapping through line numbers.
            InputType = Android.Text.InputTypes.TextFlagNoSuggestions;
            SetSingleLine(false);

            mUnderlineSpan = new LetterLineBackgroundSpan(Context);
            // This view's OnCreateActionMode returns false, so selecting text opens no copy/paste
            // action mode.
            CustomSelectionActionModeCallback = this;
        }

        /// <summary>
        /// Gets the background color span for the highlighting type
        /// </summary>
        /// <param name="highlightingColor">Background color type</param>
        /// <returns></returns>
        private static CharacterStyle GetSpanBackgroud(HighlightingColor highlightingColor)
        {
            // Each colour type pairs a pale background here with a stronger text colour from
            // GetSpanForeground. Bold has no background and gets only a StyleSpan.
            switch (highlightingColor)
            {
                case HighlightingColor.Bold:
                    return null;

                case HighlightingColor.Green:
                    return new BackgroundColorSpan(Color.Rgb(216, 241, 208));

                case HighlightingColor.Red:
                    return new BackgroundColorSpan(Color.Rgb(247, 224, 222));

                case HighlightingColor.Yellow:
                    return new BackgroundColorSpan(Color.Rgb(250, 240, 222));

                default:
                    return null;
            }
        }

        /// <summary>
        /// HighlightText applies this span and the background span to the same range.
        /// </summary>
        private static CharacterStyle GetSpanForeground(HighlightingColor highlightingColor)
        {
            switch (highlightingColor)
            {
                case HighlightingColor.Bold:
                    return new StyleSpan(TypefaceStyle.Bold);

                case HighlightingColor.Green:
                    return new ForegroundColorSpan(Color.Rgb(32, 148, 29));

                case HighlightingColor.Red:
                    return new ForegroundColorSpan(Color.Rgb(222, 0, 1));

                case HighlightingColor.Yellow:
                    return new ForegroundColorSpan(Color.Rgb(255, 177, 42));

                default:
                    return null;
            }
        }

        
        /// <summary>
        /// Re-Sets give-up image span within the text
        /// </summary>
        private void RefreshGiveupSpanIfSet()
        {
            // Removing and re-adding the icon moves it to the gap's current end after the text
            // changed. ShowGiveupSpan(false) clears isGiveupSpanSet first. So when
            // ShowGiveupSpan(true) calls RefreshAllSpans, and through it this method again, the
            // nested call returns at once and does not recurse.
            if (!isGiveupSpanSet) return;

            ShowGiveupSpan(false);
            ShowGiveupSpan(true);
        }

        /// <summary>
        /// Hides/shows the give-up image
        /// </summary>
        /// <param name="visible">True if image is shown</param>
        public void ShowGiveupSpan(bool visible)
        {
            if (visible)
            {
                // mStart stays null until SetModel has run, so there is no gap to attach the icon
                // to yet.
                if (mStart == null) return;

                // The icon span is built on the first show and reused on later shows.
                if (mGiveupSpan == null)
                {
                    var icon = ResourcesCompat.GetDrawable(Resources, Resource.Drawable.giveup, null);
                    // The icon is scaled by 1.4 on sw600 or sw720 screens. For example, a 48px
                    // icon becomes 67px, because the cast truncates 67.2.
                    var multiplier = Utils.Utils.IsSw720(Context) || Utils.Utils.IsSw600(Context) ? 1.4 : 1.0;

                    int w = (int) (icon.IntrinsicWidth*multiplier);
                    int h = (int) (icon.IntrinsicHeight*multiplier);
                    icon.SetBounds(0, 0, w, h);

                    mGiveupSpan = new CenteredImageSpan(icon, SpanAlign.Baseline);
                    // Both paddings are measured with this view's paint: half a space on the left
                    // and a full space on the right. CenteredImageSpan adds them to its reported
                    // width.
                    var fullSpaceWidth = (int) Paint.MeasureText(" ");
                    mGiveupSpan.PaddingLeft = fullSpaceWidth/2;
                    mGiveupSpan.PaddingRight = fullSpaceWidth;
                }

                //re-arrangement of inner text looks more neat instead of appending imageSpan string
                RefreshAllSpans();

                //enqueue image span
                var pos = mUnderlineSpan.EndBound - 1;
                // EndBound - 1 is the last character the underline covers, so the icon covers one
                // character at the gap's end. When it is -1, the fallback places the icon just
                // after the gap content. The span covers exactly one character, so the text keeps
                // its length.
                var start = pos != -1 ? pos : mStart.Length + GetInputText.Length;
                EditableText.SetSpan(mGiveupSpan, start, start + 1, SpanTypes.InclusiveExclusive);

                // The click handler is rebuilt on each show. It removes only the image span, and
                // leaves the click span and isGiveupSpanSet in place.
                mGiveupClickSpan = new GiveupClickableSpan {
                    Click = () => {
                        OnGiveupClick();
                        EditableText.RemoveSpan(mGiveupSpan);
                    }
                };

                // LinkMovementMethod is what passes taps to ClickableSpan objects such as
                // mGiveupClickSpan. Hiding the icon sets MovementMethod back to null.
                var method = LinkMovementMethod.Instance;
                MovementMethod = method;
                
                EditableText.SetSpan(mGiveupClickSpan, start, start + 1, SpanTypes.ExclusiveExclusive);
                isGiveupSpanSet = true;
            }
            else
            {
                isGiveupSpanSet = false;
                EditableText.RemoveSpan(mGiveupSpan);
                EditableText.RemoveSpan(mGiveupClickSpan);
                MovementMethod = null;
            }
        }

        /// <summary>
        /// This method is called on exercise set.
        /// Here you re-arrange span positions etc.
        /// </summary>
        /// <param name="m">View model of the exercise being set</param>
        public void SetModel(PracticeViewModel m)
        {
            // Reset so that a skip left pending from an earlier exercise cannot swallow a change
            // for this one.
            skipNextCheck = false;

            mModel = m;
            var text = mModel.Text;
            var begLocation = mModel.InputBegin.Location;

            var startpart = text.Substring(0, begLocation);
            // Trailing whitespace before the gap collapses into one non-breaking space, so a line
            // can't wrap between the sentence start and the gap; for example "He  " becomes "He"
            // plus U+00A0. After this, StartLen can be smaller than InputBegin.Location, while
            // InputBeginLocation still uses the model's value.
            if (startpart.Length > startpart.TrimEnd().Length)
            {
                mStart = startpart.TrimEnd() + NonBreakingSpace;
            }
            else
            {
                mStart = startpart;
            }

            // mEnd always starts with one non-breaking space, and the rest of the sentence is
            // trimmed. RefreshUnderlineSpan's end bound counts that leading space.
            mEnd = NonBreakingSpace + text.Substring(mModel.InputEnd.Location).Trim();

            // mAnswer sets how much padding the gap gets, through SetAnswer and OnCharInGapErased.
            mAnswer = mModel.CurrentExerciseSession.GetTextForGiveupHint();

            //Устанавливаем все что есть
            this.SetAnswer("", false);
            // The model receives the padded gap content, non-breaking spaces included.
            mModel.InputText = GetInputText;

            // Поскольку всегда вначале есть фикс. строка - начинаем выделение со второго символа - начала инпута.
            SetSelection(1);

            // The underline bounds depend on the text just set, so this runs after SetAnswer.
            RefreshUnderlineSpan();

            // A new listener is attached each time so that it holds the current model.
            SetOnTouchListener(new TouchListener(this, mModel));
        }

        /// <summary>
        /// Rebuilds the whole text around text and places the cursor after it. Assigning Text
        /// raises OnTextChanged before the selection is set. SetSelection throws
        /// IndexOutOfBoundsException when the offset passes the text end; that is caught and
        /// logged.
        /// </summary>
        private void InsertIntoGap(string text)
        {
            Text = mStart + text + mEnd;

            try
            {
                SetSelection(InputBeginLocation + GetInputText.Length);
            }
            catch (IndexOutOfBoundsException e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Works like InsertIntoGap but restores a cursor offset given by the caller. The selection
        /// is left alone when that offset is not below the new length.
        /// </summary>
        private void InsertIntoGapWithSpace(string text, int selectionPos)
        {
            Text = mStart + text + mEnd;

            if (selectionPos < TextLength)
            {
                SetSelection(selectionPos);
            }
        }

        private bool IsSingleWord =>
            mModel != null && mModel.IsSingleWordExercise || mStart.IsNullOrEmpty() && mEnd.IsNullOrEmpty();

        /// <summary>
        /// Writes text into the gap. An empty text with a known answer instead leaves a padded
        /// blank, and the padding count has a floor of five: 5 for "go", 7 for "because". When
        /// highlight is set, the inserted text is coloured primary blue.
        /// </summary>
        public void SetAnswer([JetBrains.Annotations.NotNull] string text, bool highlight = false)
        {
            if (text == null) throw new ArgumentNullException(nameof(text));

            Android.Util.Log.Debug("PracticeEditText", "## Setting Answer: " + text);

            InsertIntoGap(text);

            if (text.IsNullOrEmpty() && mAnswer != null)
            {
                // Set before the padding rewrite, so the OnTextChanged it raises only refreshes
                // spans.
                skipNextCheck = true;
                AddSpacingIntoGap(Math.Max(5, mAnswer.Length));
            }

            // The offset comes from the model's InputBegin, not from mStart's length.
            var beginLDBefore = InputBeginLocation;
            try
            {
                SetSelection(beginLDBefore + text.Length);

                if (highlight)
                {
                    EditableText.SetSpan(
                        new ForegroundColorSpan(Resources.GetColor(Resource.Color.primary_blue)), 
                        beginLDBefore, 
                        beginLDBefore + text.Length, 
                        SpanTypes.Intermediate);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("crash on SetAnswer:" + e.StackTrace);
            }
        }

        /// <summary>
        /// Selects/deselects a particular range of input area
        /// </summary>
        /// <param name="location">Index of the symbol</param>
        /// <param name="lenght">Length of the input area that needs to be selected</param>
        /// <param name="deselect">Indicates if the range needs to be deselected</param>
        public void SelectInput(int location, int lenght, bool deselect = false)
        {
            // Each call adds a new span. Deselecting does not remove earlier spans; it lays a
            // transparent span over the range. Failures are reported, not rethrown.
            try
            {
                EditableText.SetSpan(
                    new BackgroundColorSpan(deselect ? Color.Transparent : Application.Current.Colors.PrimaryCorporate.ToAndroidColor(.3f)),
                    location, 
                    location + lenght, 
                    SpanTypes.Intermediate);
            }
            catch (Exception e)
            {
                e.Report();
            }
        }

        /// <summary>
        /// Trim removes the padding because .NET treats U+00A0 as whitespace. For example, U+00A0 +
        /// "went" + U+00A0 submits "went".
        /// </summary>
        public string GetAnswerToSubmit => GetInputText.Trim();

        /// <summary>
        /// The gap is whatever lies between the fixed parts. This needs the text to be at least
        /// StartLen + EndLen long, which OnTextChanged keeps by undoing deletions that reach mStart
        /// or mEnd.
        /// </summary>
        private string GetInputText => Text.Substring(StartLen, TextLength - EndLen - StartLen);


        /// <summary>
        /// Removes all bold marks on the text
        /// </summary>
        public void ClearBoldSpans()
        {
            // Removes only StyleSpans whose style is bold, looked up over the range 0 to Length()
            // - 1.
            foreach (var span in EditableText
                .GetSpans(0, EditableText.Length() - 1, Java.Lang.Class.FromType(typeof(StyleSpan)))
                .Where(span => ((StyleSpan) span).Style == TypefaceStyle.Bold))
            {
                EditableText.RemoveSpan(span);
            }
        }

        /// <summary>
        /// Colorizes differently an array of InputHighlight elements
        /// </summary>
        /// <param name="highlights">InputHighlight elements list</param>
        public void HighlightText(IEnumerable<PracticeViewModel.Highlight> highlights = null)
        {
            // When no highlights are passed, the model's InputText is synced first and then its
            // Highlights are used.
            if (highlights == null && mModel != null)
            {
                mModel.InputText = GetInputText;
                highlights = mModel.Highlights;
            }

            if (highlights == null) return;

            foreach (var highLight in highlights)
            {
                var start = highLight.Range.Location;
                var end = start + highLight.Range.Length;

                // A span is applied only when its range ends before the text's end, so a range
                // that reaches the last character is skipped.
                var startOfLastPart = base.Text.Length;

                if (end < startOfLastPart)
                {
                    EditableText.SetSpan(
                        GetSpanBackgroud(highLight.Type), start, end, SpanTypes.InclusiveInclusive);
                    EditableText.SetSpan(
                        GetSpanForeground(highLight.Type), start, end, SpanTypes.InclusiveInclusive);
                }
            }
        }
        
        /// <summary>
        /// Runs both for user typing and for this class's own Text and TextFormatted assignments.
        /// </summary>
        protected override void OnTextChanged(Java.Lang.ICharSequence text, int start, int lengthBefore, int lengthAfter)
        {
            base.OnTextChanged(text, start, lengthBefore, lengthAfter);

            // The skip clears itself and only refreshes spans, so each programmatic rewrite skips
            // detection once.
            if (skipNextCheck)
            {
                skipNextCheck = false;
                RefreshAllSpans();
                return;
            }

            var ev = new TypingEvent(text, start, lengthBefore, lengthAfter);
            
            // An erasing change that leaves the text not starting with mStart, not ending with
            // mEnd, or shorter than both together has reached a fixed part, so the previous text
            // is put back. Backspacing over the non-breaking space that ends mStart is one such
            // case. The restore sets skipNextCheck, so the change it raises is skipped.
            if (prevText != null && mTypingEventsDetector.OnLastCharInGapErased(ev, mStart, mEnd))
            {
                skipNextCheck = true;
                text = prevText;
                TextFormatted = text;
            }

            // This returns at least 2 whenever mAnswer is non-empty, whether or not anything was
            // erased, so with a known answer the gap is padded again on every unskipped change.
            // For answer "went", input "we" gives 2, and "wentt" gives Max(2, -1) = 2.
            var erasedDiff = mTypingEventsDetector.OnCharInGapErased(ev, mAnswer, GetInputText.Trim());
            if (erasedDiff > 0)
            {
                skipNextCheck = true;
                AddSpacingIntoGap(erasedDiff);
            }

            // A copy of the current text, kept so that a later deletion into the fixed parts can
            // be undone to it.
            prevText = new Java.Lang.String(Text.Substring(0, Text.Length));

            RefreshAllSpans();        
        }

        /// <summary>
        /// Rebuilds the gap as one leading non-breaking space, then the trimmed input, then the
        /// spacing without its first character. Trimming first removes the old padding, so padding
        /// never builds up. The cursor stays at SelectionStart.
        /// </summary>
        private void AddSpacingIntoGap(int erasedDiff)
        {
            var spacing = NonBreakingSpace.Repeat(erasedDiff);
            InsertIntoGapWithSpace(
                NonBreakingSpace + GetInputText.Trim() + spacing.Substring(1), 
                SelectionStart);
        }

        /// <summary>
        /// Runs in this order: model sync, underline bounds, bold highlights, then the give-up
        /// icon, whose position is read from the underline bounds set just before.
        /// </summary>
        private void RefreshAllSpans()
        {
            if (mModel != null)
            {
                //Update model's InputText 
                mModel.InputText = GetInputText;
            }

            RefreshUnderlineSpan();
            RefreshBoldSpans();
            RefreshGiveupSpanIfSet();
        }

        private void RefreshBoldSpans()
        {
            // BoldSpans is null only when there is no model.
            if (BoldSpans != null)
            {
                ClearBoldSpans();
                HighlightText(BoldSpans);
            }
        }

        /// <summary>
        /// Worked example: for "She ___ home" with InputBegin 4 and answer "go", the text is
        /// "She"+U+00A0+"go"+U+00A0+"home" (length 11, EndLen 5). The start is 5 - 2 = 3 and the
        /// end is 11 - 5 + 1 = 7, so the bounds cover the non-breaking space on each side of "go".
        /// </summary>
        private void RefreshUnderlineSpan()
        {
            if (TextLength > 0 && mUnderlineSpan != null)
            {
                var start = Math.Max(0, InputBeginLocation - 2);
                var end = TextLength - EndLen + 1;

                mUnderlineSpan.SetBounds(start, end);

                var startLP = 0;
                var endLP = 0;
                // A gap at the very start or end of the sentence gets padding on that side. When a
                // bound sits on a wrapped line, the padding becomes 10 per line index instead, for
                // example 20 at line index 2.
                if (mStart.IsNullOrEmpty()) startLP = UnderlineSpanPadding;
                if (mEnd.IsNullOrEmpty()) endLP = UnderlineSpanPadding;

                var startLine = GetLineNumByPosition(mUnderlineSpan.StartBound);
                if (startLine > 0)
                {
                    startLP = UnderlineSpanPadding * startLine;
                }

                var endLine = GetLineNumByPosition(mUnderlineSpan.EndBound);
                if (endLine > 0)
                {
                    endLP = UnderlineSpanPadding * endLine;
                }

                mUnderlineSpan.PaddingLeft = startLP;
                mUnderlineSpan.PaddingRight = endLP;

                // The same span object is set each time; setSpan moves a span that is already
                // attached rather than adding a copy.
                EditableText.SetSpan(mUnderlineSpan, 0, TextLength, SpanTypes.InclusiveExclusive);
            }
        }

        //Получает только выделенные bold-ом тексты
        private IEnumerable<PracticeViewModel.Highlight> BoldSpans => mModel?.Highlights.Where(highlight => highlight.Type == HighlightingColor.Bold);

        /// <summary>
        /// Returns -1 when the position is -1, when there is no Layout yet, or when the lookup
        /// throws. Callers then add no line-based padding.
        /// </summary>
        private int GetLineNumByPosition(int position)
        {
            try
            {
                if (position != -1 && Layout != null)
                {
                    return Layout.GetLineForOffset(position);
                }
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e);
            }
            return -1;
        }

        /// <summary>
        /// Clamps both ends into the range from InputBeginLocation to InputBeginLocation plus the
        /// trimmed answer length, capped at TextLength. With InputBeginLocation 5 and answer "go",
        /// a tap at 2 becomes 5..5 and a drag from 3 to 9 becomes 5..7. The SetSelection call
        /// raises this method again with matching values, so it does not loop. Nothing is changed
        /// when the clamped end equals TextLength.
        /// </summary>
        protected override void OnSelectionChanged(int selStart, int selEnd)
        {
            if (mModel != null && TextLength > 0)
            {
                var answerLength = GetInputText.Trim().Length;
                
                // answerLength - длина выделения свечения вокруг текста внутри бланка
                // maxInputEnd - максимально допустимое число, конец свечения в бланке
                var maxInputEnd = Math.Min(InputBeginLocation + answerLength, TextLength);

                // outputCusorStart - начало выделения, учитывает ограничения InputBeginLocation и maxInputEnd
                var outputCusorStart = Math.Min(Math.Max(selStart, InputBeginLocation), maxInputEnd);
                // outputCusorEnd - конец выделения, учитывает ограничения InputBeginLocation, maxInputEnd и TextLength (конец всего учебного текста)
                var outputCusorEnd = Math.Max(Math.Min(selEnd, maxInputEnd), InputBeginLocation);

                // если диапазон выделения выдеден за пределы, то более одного слова тапнуть будет нельзя. 
                if ((outputCusorStart != selStart || outputCusorEnd != selEnd) && outputCusorEnd < TextLength)
                {
                    SetSelection(outputCusorStart, outputCusorEnd);
                }
            }

            base.OnSelectionChanged(selStart, selEnd);
        }

        public bool OnActionItemClicked(Android.Views.ActionMode mode, IMenuItem item)
        {
            return false;
        }

        /// <summary>
        /// Returning false cancels the selection action mode, so no copy/cut/paste bar appears and
        /// the other callbacks are not used.
        /// </summary>
        public bool OnCreateActionMode(Android.Views.ActionMode mode, IMenu menu)
        {
            return false;
        }

        public void OnDestroyActionMode(Android.Views.ActionMode mode)
        {
        }

        public bool OnPrepareActionMode(Android.Views.ActionMode mode, IMenu menu)
        {
            return false;
        }


        private class TypingEventsDetectorImpl : ITypingEventsDetector
        {
            /// <summary>
            /// An empty or null answer gives 0, which turns off padding in OnTextChanged.
            /// </summary>
            public int OnCharInGapErased(TypingEvent ev, string originalanswer, string inputText)
            {
                return (originalanswer.IsNullOrEmpty())
                    ? 0
                    : Math.Max(2, originalanswer.Length - inputText.Length);
            }

            public bool OnLastCharInGapErased(TypingEvent ev, string startPart, string endPart)
            {
                // A null startPart means SetModel has not run, so no deletion counts as reaching a
                // fixed part.
                return startPart != null && ev.IsErasing
                     && (!ev.Text.ToString().StartsWith(startPart)
                         || !ev.Text.ToString().EndsWith(endPart)
                         || ev.Text.Length() < startPart.Length + endPart.Length);
            }
        }

        public interface ITypingEventsDetector
        {
            int OnCharInGapErased(TypingEvent ev, string originalanswer, string inputText);
            bool OnLastCharInGapErased(TypingEvent ev, string startPart, string endPart);
        }

        /// <summary>
        /// Carries OnTextChanged's arguments. IsErasing is true when fewer characters replaced the
        /// changed range than were there before.
        /// </summary>
        public class TypingEvent
        {
            public Java.Lang.ICharSequence Text { get; set; }
            public int Start { get; set; }
            public int LengthBefore { get; set; }
            public int LengthAfter { get; set; }

            public TypingEvent(Java.Lang.ICharSequence text, int start, int lengthBefore, int lengthAfter)
            {
                Text = text;
                Start = start;
                LengthBefore = lengthBefore;
                LengthAfter = lengthAfter;
            }
        
            public bool IsErasing => LengthBefore > LengthAfter;
        }

        /// <summary>
        /// Passes a tap on the icon's character to Click. UpdateDrawState does not call the base
        /// method and turns off underlining, so the character gets neither an underline nor the
        /// link colour.
        /// </summary>
        private class GiveupClickableSpan : ClickableSpan
        {
            public System.Action Click { private get; set; }

            public override void OnClick(global::Android.Views.View widget)
            {
                Click?.Invoke();
            }

            public override void UpdateDrawState(TextPaint ds)
            {
                ds.UnderlineText = false;
            }
        }

        public class CenteredImageSpan : ImageSpan
        {
            private WeakReference<Drawable> mDrawableRef;
            public int PaddingLeft { private get;  set; }
            public int PaddingRight { private get; set; }

            public CenteredImageSpan(Drawable context, SpanAlign spanAlign) : base(context, spanAlign)
            {
                
            }

            /// <summary>
            /// Copying the paint's font metrics into fm keeps the text's line height, so a taller
            /// icon does not make the line taller. The width is the drawable's right edge plus both
            /// paddings.
            /// </summary>
            public override int GetSize(Paint paint, Java.Lang.ICharSequence text, int start, int end, Paint.FontMetricsInt fm)
            {
                var rect = GetCachedDrawable().Bounds;
                if (fm != null)
                {
                    Paint.FontMetricsInt fontMetricsInt = paint.GetFontMetricsInt();
                    fm.Ascent = fontMetricsInt.Ascent;
                    fm.Descent = fontMetricsInt.Descent;
                    fm.Top = fontMetricsInt.Top;
                    fm.Bottom = fontMetricsInt.Bottom;
                }
                return (rect.Right + PaddingRight + PaddingLeft);
            }

            public override void Draw(Canvas canvas,
                Java.Lang.ICharSequence text, int start, int end, float x,
                int top, int y, int bottom, Paint paint)
            {
                // image to draw
                Drawable b = GetCachedDrawable();
                canvas.Save();

                int transY = b.IntrinsicHeight;
                int fontAscent = paint.GetFontMetricsInt().Ascent;
                int fontDescent = paint.GetFontMetricsInt().Descent;
                // Worked example: bottom 100, bounds bottom 40, intrinsic height 40, ascent -30
                // and descent 8 give 100 - 40 + (40 - 8 - 30) / 2 = 61.
                int calcY = bottom - b.Bounds.Bottom + (transY - fontDescent + fontAscent) / 2;
                canvas.Translate(x + PaddingLeft, calcY);


                b.Draw(canvas);
                canvas.Restore();
            }

            /**
             * A Drawable object may only exist once so you can't reuse it for other
             * spans. If you want to use a same image multiple times you have to return
             * a new Drawable instance in each call of get
             */
            private Drawable GetCachedDrawable()
            {
                // Keeps the Drawable property's result through a weak reference and reads the
                // property again once the reference has been collected.
                Drawable drawable = null;
                mDrawableRef?.TryGetTarget(out drawable);
                if (drawable == null)
                {
                    drawable = Drawable;
                    mDrawableRef = new WeakReference<Drawable>(drawable);
                }

                return drawable;
            }
        }
        
        /// <summary>
        /// On any touch it clears SubmitAnswerJustPressed, lays a transparent background over the
        /// model's InputTextRangeInGap, and focuses the view with the cursor shown.
        /// </summary>
        protected class TouchListener : Java.Lang.Object, IOnTouchListener
        {
            private readonly PracticeEditText editText;

            private readonly Mobile.Core.ViewModel.Practice.PracticeViewModel model;

            public TouchListener(PracticeEditText et, Mobile.Core.ViewModel.Practice.PracticeViewModel viewModel)
            {
                this.editText = et;
                this.model = viewModel;
            }

            public bool OnTouch(global::Android.Views.View v, MotionEvent e)
           {
                this.model.SubmitAnswerJustPressed = false;

                editText.SelectInput(
                    model.InputTextRangeInGap.Location, model.InputTextRangeInGap.Length, true);

                editText.RequestFocus();
                editText.SetCursorVisible(true);

                // Returning false lets EditText handle the touch as well and place the cursor,
                // which OnSelectionChanged then clamps.
                return false;
            }
        }
    }
}
