/*
 * Turns a long press on text into a translation popup. The host forwards each touch event and the
 * current root view to DispatchTouchEvent, a GestureDetector reports long presses, and FindViewAt
 * picks the visible TextView under the finger. ProcessView finds the word around the touched
 * character and marks it with a half-transparent span. It also stores the span range in the view's
 * Tag and anchors a Tooltip above that line, showing translations from DictionaryApi. Dismissing
 * the tooltip clears the highlight through onDismiss, tapping its content opens a dictionary
 * search for the word, and a drag past ScrollTreshold hides it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Core.Sources.Onboarding.Tooltip;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Utils.Extension;
using Android.Core.Sources.Widgets;
using SolvoVia.Common;
using MobileBackend.DictionaryApi;
using Math = System.Math;
using String = System.String;
using Trace = Android.Util.Log;

namespace Android.Core.Sources.Screens.Dictionary
{
    /// <summary>
    /// Класс, который при long-tap по слову обрабатывает вьюху,
    /// по которой нажали, отображает всплывающий перевод и поиск в словаре.
    /// </summary>
    public class TapWordController : Tooltip.OnDismissListener
    {
        /// <summary>
        /// Half-size in pixels of the square tested around the touch on Quad HD screens, where the
        /// point test becomes a 30 by 30 pixel overlap test.
        /// </summary>
        private const int QuadHdAreaExtension = 15;

        /// <summary>
        /// View tag key marking views that FindViewAt must skip; MarkAsTapIgnored sets it.
        /// </summary>
        private static readonly int WordTapIgnoredTag = Resource.Id.tap_word_ignored;

        /// <summary>
        /// Root passed with the latest DispatchTouchEvent call. OnLongPress searches this root, so
        /// it always matches the current gesture.
        /// </summary>
        private ViewGroup Root { get; set; }

        private readonly InitializerActivity mActivity;

        private readonly int mContainerId;
        /// <summary>
        /// GetSingleTapGestureDetector recreates this on demand once its Java peer has been
        /// disposed.
        /// </summary>
        private GestureDetector mSingleTapGestureListener;

        /// <summary>
        /// ProcessView sets this when a popup is shown, and DispatchTouchEvent clears it on the
        /// next Up so that release is reported as handled.
        /// </summary>
        private bool mViewProcessed;

        private Tooltip mTootip;

        /// <summary>
        /// Pixels of movement on either axis, measured from the Down position, that count as a
        /// scroll and hide the popup.
        /// </summary>
        private const int ScrollTreshold = 50;


        public void HidePopupIfShown()
        {
            if (mTootip != null && mTootip.isShowing())
            {
                mTootip.dismiss(true);
            }
        }

        /// <summary>
        /// Position of the last Down event; -1 until one has been seen.
        /// </summary>
        private double oldX = -1;

        private double oldY = -1;

        private readonly bool bIsQuadHD;

        public TapWordController(InitializerActivity activity, int containerId)
        {
            mActivity = activity;
            mContainerId = containerId;
            bIsQuadHD = Android.Core.Sources.Utils.Utils.IsQuadHD(mActivity);
            mSingleTapGestureListener = new GestureDetector(new TapGestureListener(this));
        }

        private GestureDetector GetSingleTapGestureDetector()
        {
            // A disposed detector can no longer take events, so a new one is built around the same
            // controller.
            if (mSingleTapGestureListener.IsDisposed())
            {
                mSingleTapGestureListener = new GestureDetector(new TapGestureListener(this));
            }
            return mSingleTapGestureListener;
        }

        private void DetectScrollAndHidePopup(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down)
            {
                oldX = e.GetX();
                oldY = e.GetY();
            }
            if (e.Action == MotionEventActions.Move)
            {
                var newX = e.GetX();
                var newY = e.GetY();
                var deltaX = Math.Abs(oldX - newX);
                var deltaY = Math.Abs(oldY - newY);
                // For a Down at (10, 10), a Move to (70, 20) gives deltaX 60, which is over 50, so
                // the popup is hidden. Small jitter during a long press stays under the threshold.
                if (deltaX > ScrollTreshold || deltaY > ScrollTreshold)
                {
                    HidePopupIfShown();
                }
            }
        }

        /// <summary>
        /// Must be called for every touch event on the screen: Down and Move feed the scroll check,
        /// and the detector needs the full sequence to recognise a long press. Returns true only
        /// for the Up that ends a long press which showed a popup.
        /// </summary>
        public bool DispatchTouchEvent(MotionEvent e, ViewGroup root)
        {
            Root = root;
            DetectScrollAndHidePopup(e);
            GetSingleTapGestureDetector().OnTouchEvent(e);
            if (e.Action == MotionEventActions.Up && mViewProcessed)
            {
                mViewProcessed = false;
                return true;
            }
            return false;
        }

        public static bool CheckIfTextView(View v)
        {
            return v is TextView;
        }

        // depth-first search for a text view under the point
        // inside [parent]
        public View FindViewAt(ViewGroup parent, int x, int y)
        {
            if (parent.ChildCount == 0)
            {
                return null;
            }
            // Children are scanned from last to first, so the view drawn on top is found before
            // those beneath it. Visible ViewGroups are searched recursively, and the first match
            // wins.
            for (var i = parent.ChildCount - 1; i >= 0; i--)
            {
                var child = parent.GetChildAt(i);
                var group = child as ViewGroup;
                if (group != null && group.Visibility == ViewStates.Visible)
                {
                    var tmp = FindViewAt(group, x, y);
                    if (tmp != null)
                    {
                        return tmp;
                    }
                }
                else if (child != null && child.Visibility == ViewStates.Visible && CheckIfTextView(child)
                        && !IsTapIgnored(child))
                {
                    // Only visible TextViews that are not marked as ignored are tested, against
                    // their on-screen bounds.
                    var viewLocation = new int[2];
                    child.GetLocationOnScreen(viewLocation);
                    if (CheckIntersection(x, y, viewLocation, child.Width, child.Height))
                    {
                        return child;
                    }
                }
            }
            return null;
        }

        private bool CheckIntersection(int x, int y, int[] viewLocation, int viewW, int viewH)
        {
            // On normal screens the point must lie inside the view. On Quad HD screens any view
            // whose rectangle overlaps the area around the point matches.
            if (!bIsQuadHD)
            {
                return CheckIntersectionByPoint(x, y, viewLocation, viewW, viewH);
            }
            return CheckIntersectionByRect(x, y, viewLocation, viewW, viewH);
        }

        /// <summary>
        /// A touch at (100, 200) gives the area (85, 185)-(115, 215), so a view ending at x = 90
        /// still matches. Rect.Intersect also shrinks r to the overlap, which is not used
        /// afterwards.
        /// </summary>
        private bool CheckIntersectionByRect(int x, int y, int[] viewLocation, int viewW, int viewH)
        {
            // area arround the ponter
            var ptr = new Rect(x - QuadHdAreaExtension, y - QuadHdAreaExtension, x + QuadHdAreaExtension, y + QuadHdAreaExtension);

            //rect of the view
            var r = new Rect(viewLocation[0], viewLocation[1], viewLocation[0] + viewW, viewLocation[1] + viewH);
            return r.Intersect(ptr);
        }

        private bool CheckIntersectionByPoint(int x, int y, int[] viewLocation, int viewW, int viewH)
        {
            var viewRect = new Rect(viewLocation[0], viewLocation[1], viewLocation[0] + viewW, viewLocation[1] + viewH);
            return viewRect.Contains(x, y);
        }

        private void ProcessView(TextView v, float x, float y)
        {
            var text = v.Text;

            if (text.IsNullOrEmpty())
            {
                return;
            }

            var visibleRect = new Rect();
            v.GetGlobalVisibleRect(visibleRect);

            var location = new int[2];
            v.GetLocationOnScreen(location);

            // sometimes, when keyboard is shown on the screen, offset of parent
            // is incorrect
            var offset = visibleRect.Top - location[1];

            // coordinates of the press relative to view
            var relX = x - visibleRect.Left;
            // relY works out to y minus the view's top from GetLocationOnScreen, while relX uses
            // the visible rect's left edge. For a visible top of 300 and a location top of 280,
            // offset is 20, and a touch at y 350 gives relY 70.
            var relY = y - visibleRect.Top + offset;

            var offsetIndex = v.GetOffsetForPosition(relX, relY);
            // -1 means no character lies under the position, and an offset equal to the text
            // length means the touch is past the last character. In both cases nothing is
            // highlighted.
            if (offsetIndex == -1 || offsetIndex == text.Length)
            {
                return;
            }
            // The word runs from just after the nearest non-letter-or-digit before the touch up to
            // the first one at or after it; whitespace and punctuation fall under the same test.
            // For "Hello, world!" touched at offset 9, the backward scan stops at the space at 6,
            // giving start 7. The forward scan stops at '!' at 12, so the word is "world".
            var start = 0;
            var stopChars = text.Substring(0, offsetIndex).ToCharArray();
            for (var i = stopChars.Length - 1; i >= 0; i--)
            {
                var c = stopChars[i];
                if (Char.IsWhiteSpace(c) || Char.IsPunctuation(c) || !Char.IsLetterOrDigit(c))
                {
                    start = i + 1;
                    break;
                }
            }
            var end = text.Length;
            var spanChars = text.ToCharArray();
            for (var i = offsetIndex; i < text.Length; i++)
            {
                var c = spanChars[i];
                if (Char.IsWhiteSpace(c) || Char.IsPunctuation(c) || !Char.IsLetterOrDigit(c))
                {
                    end = i;
                    break;
                }
            }
            var length = end - start;
            var word = text.Substring(start, length).Trim();

            var ssb = new SpannableString(text);

            var myColor = mActivity.Resources.GetColor(Resource.Color.primary_blue);
            // Make the color half transparent
            myColor.A = 127;

            ssb.SetSpan(new BackgroundColorSpan(myColor), start, start + length, SpanTypes.InclusiveInclusive);
            v.TextFormatted = ssb;
            var spannedTextViewInfo = new SpannedTextViewInfo
            {
                Tv = v,
                SpanStart = start,
                SpanEnd = start + length
            };
            // The Tag carries the span range for onDismiss, which casts the anchor's Tag back to
            // SpannedTextViewInfo. Any earlier Tag on the view is replaced.
            v.Tag = spannedTextViewInfo;
            var topOfLine = y;
            var textLayout = v.Layout;
            if (textLayout != null)
            {
                // When a layout exists, the anchor y moves from the touch point to half a text
                // size above the line's baseline, which GetLineBounds returns. It is then shifted
                // to screen coordinates by the visible top. A baseline of 0 keeps the touch y.
                var lineNum = textLayout.GetLineForOffset(offsetIndex);
                var r = new Rect();
                var b = v.GetLineBounds(lineNum, r);
                if (b != 0)
                {
                    var size = v.TextSize;
                    topOfLine = b - (size / 2);
                    topOfLine += visibleRect.Top;
                }
            }
            // A one-pixel-wide anchor at the touch x, so the tooltip's arrow points at the pressed
            // spot.
            var anchorRect = new RectF(x, topOfLine, x + 1, topOfLine - 1);
            ShowPopup(v, anchorRect, word);
            mViewProcessed = true;
        }

        private void ShowPopup(View anchorView, RectF anchorRect, String word)
        {
            if (word.IsNullOrEmpty())
            {
                return;
            }

            View content = View.Inflate(mActivity, Resource.Layout.tap_word_popup, null);
            content.Clickable = true;
            content.FindViewById<CustomFontTextView>(Resource.Id.tapped_word).Text = word.ToLower();
            // All translations returned for the word are joined with ", " into the tooltip text.
            var translations = DictionaryApi.GetWordTranslations(word).Select(phrase => phrase.value).ToArray();
            String translationString = string.Join(", ", translations);

            Trace.Debug("TapWordController", "### Showing Popup with text: " + translationString);
            var builder = new Tooltip.Builder(mActivity)
                                    .anchorView(anchorView)
                                    .anchorRect(anchorRect)
                                    .text(translationString)
                                    .ArrowColor(Resource.Color.black)
                                    .contentView(content, Resource.Id.tapped_word_translation)
                                    .gravity(GravityFlags.Top);
            // Touches inside the tooltip do not dismiss it, so the content's Click handler below
            // can open the dictionary.
            builder.mDismissOnInsideTouch = false;
            // The controller is the dismiss listener, which removes the word highlight.
            builder.mOnDismissListener = this;
            mTootip = builder.build();
            mTootip.show();

            content.Click += (a, b) =>
            {
                ShowDictionary(word, mContainerId);
                mTootip.dismiss(false);
            };
        }

        public void onDismiss(bool dismissedByUser, Tooltip tooltip)
        {
            // Relies on the anchor's Tag having been set in ProcessView.
            var tvTag = tooltip.mAnchorView.Tag;
            ((SpannedTextViewInfo)tvTag).ClearSpan();
        }

        private class SpannedTextViewInfo : Java.Lang.Object
        {
            public TextView Tv { private get; set; }

            public int SpanStart { private get; set; }

            public int SpanEnd { private get; set; }

            public void ClearSpan()
            {
                // Looks up BackgroundColorSpans within the stored range and removes only the first
                // one found. It then reassigns the text so the view redraws.
                var ssb = SpannableString.ValueOf(Tv.TextFormatted);
                var spans = ssb.GetSpans(SpanStart, SpanEnd, Java.Lang.Class.FromType(typeof(BackgroundColorSpan)));

                if (spans == null || !spans.Any())
                {
                    return;
                }

                ssb.RemoveSpan(spans[0]);
                Tv.TextFormatted = ssb;
            }
        }

        private void ShowDictionary(String query, int containerId)
        {
            var args = new Bundle();
            args.PutString("DictWordsListFrg.SearchArgTag", query);
            // The word becomes the search argument of the dictionary list fragment, which is shown
            // with FadeInFragment.
            var dictFrg = DictWordsListFrg.GetInstance(args);

            mActivity.FadeInFragment(dictFrg);
        }

        private class TapGestureListener : GestureDetector.SimpleOnGestureListener
        {
            private readonly TapWordController mOuter;

            public TapGestureListener(TapWordController outer)
            {
                mOuter = outer;
            }

            public override void OnLongPress(MotionEvent e)
            {
                Trace.Debug("TapWordController", "### OnLongPress ");
                var x = e.GetX();
                var y = e.GetY();
                // Searches the Root from the latest DispatchTouchEvent. A null result fails
                // CheckIfTextView, so long presses outside text do nothing.
                var v = mOuter.FindViewAt(mOuter.Root, (int)x, (int)y);
                Trace.Debug("TapWordController", "### View Found: " + v);
                if (CheckIfTextView(v))
                {
                    mOuter.ProcessView((TextView)v, x, y);
                }
            }
        }

        /// <summary>
        /// FindViewAt skips views marked this way, so long-pressing them never shows a translation.
        /// </summary>
        public static void MarkAsTapIgnored(View v)
        {
            v.SetTag(WordTapIgnoredTag, new Java.Lang.Boolean(true));
        }

        private static bool IsTapIgnored(View v)
        {
            return GetBoolTag(v, WordTapIgnoredTag);
        }

        private static void SetBoolTag(View v, int tag, bool value)
        {
            v.SetTag(tag, new Java.Lang.Boolean(value));
        }

        private static bool GetBoolTag(View v, int tag)
        {
            var objTag = v.GetTag(tag) as Java.Lang.Boolean;
            // A missing or non-Boolean tag reads as false.
            return objTag != null && objTag.BooleanValue();
        }
    }
}
