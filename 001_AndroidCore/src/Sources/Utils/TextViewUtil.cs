/*
 * Builds styled and clickable text for TextViews and maps touch points to character offsets. Link
 * helpers wrap strings in a click span plus a foreground color span; SetFormattedLinkedText joins
 * several of these and installs a LinkMovementMethod so the spans receive taps. The offset helpers
 * clamp a touch point into the view's content area and add the scroll offset before asking the
 * Layout.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using static SolvoVia.CoreFeedbackApi.Exercise;
using Android.Core.Sources.Screens.Registration;
using Color = Android.Graphics.Color;
using Object = Java.Lang.Object;
using Math = System.Math;

namespace Android.Core.Sources.Utils
{
	public class TextViewUtil
	{
		/// <summary>
		/// An empty URL returns the text unstyled, which GetSpannedString uses for the text around
		/// a link.
		/// </summary>
		public static SpannableString CreateClickableUrlSpan(string str, string url, Context activity)
		{
			var builder = new SpannableString(str);

			if (TextUtils.IsEmpty(url))
			{
				return builder;
			}
			
			var clickableSpan = new LinkClickableSpan();
			clickableSpan.Click += (v) => Utils.OpenBrowser(activity, url);
			// Both spans cover the whole string, from 0 to str.Length.
			builder.SetSpan(clickableSpan, 0, str.Length, SpanTypes.InclusiveExclusive);
			builder.SetSpan(new ForegroundColorSpan(activity.Resources.GetColor(Resource.Color.blue)), 0, str.Length, SpanTypes.InclusiveExclusive);

			return builder;
		}
		
		public static SpannableString CreateClickableSpan(string str, Context activity, Action<View> onClick)
		{
			var builder = new SpannableString(str);

			// A null click handler leaves the text plain, without the color.
			if (onClick == null) return builder;
			
			var clickableSpan = new LinkClickableSpan();
			clickableSpan.Click += onClick;
			builder.SetSpan(clickableSpan, 0, str.Length, SpanTypes.InclusiveExclusive);
			builder.SetSpan(new ForegroundColorSpan(activity.Resources.GetColor(Resource.Color.blue)), 0, str.Length, SpanTypes.InclusiveExclusive);
			return builder;
		}
		
		/// <summary>
		/// Returns the character offset under a touch point, or -1 when there is no layout.
		/// </summary>
		public static int GetOffsetForPosition(TextView textView, float x, float y)
		{
			 if (textView.Layout == null)
				 return -1;
 
			 var line = GetLineAtCoordinate(textView, y);
			 if (line >= 0)
				 return GetOffsetAtCoordinate(textView, line, x);
			 return -1;
		}
		
		private static int GetOffsetAtCoordinate(TextView textView, int line, float x)
		{
			// Example: with TotalPaddingLeft 10, Width 200 and TotalPaddingRight 10, x = 5 clamps
			// to 0 and x = 300 becomes 290 and clamps to 179, each then plus ScrollX.
			x = ConvertToLocalHorizontalCoordinate(textView, x);
			return textView.Layout.GetOffsetForHorizontal(line, x);
		}

		private static float ConvertToLocalHorizontalCoordinate(TextView textView, float x)
		{
			x -= textView.TotalPaddingLeft;
			x = Math.Max(0.0f, x);
			x = Math.Min(textView.Width - textView.TotalPaddingRight - 1, x);
			x += textView.ScrollX;
			return x;
		}
		
		private static int GetLineAtCoordinate(TextView textView, float y)
		{
			y -= textView.TotalPaddingTop;
			y = Math.Max(0.0f, y);
			// The bottom bound is one pixel above the bottom padding, so y stays inside the last
			// drawn row.
			var bottom = textView.Height - textView.TotalPaddingBottom - 1;
			y = Math.Min((float) bottom, y);
			y += textView.ScrollY;

			// ScrollY is added after clamping, so the line is looked up in layout coordinates.
			return textView.Layout.GetLineForVertical((int) y);
		}
		
		public static void HighlightTextRangeWithAnimation(String text, TextView control, Mobile.Tools.Range range, HighlightingColor color, Android.Views.Animations.Animation anim, bool applyBackColor = true)
		{
			// Starts from the control's current formatted text, so spans already on it are kept.
			var str = new SpannableStringBuilder(control.TextFormatted);
			Mobile.Tools.Color highlightColor, textColor;

			switch(color)
			{
				case SolvoVia.CoreFeedbackApi.Exercise.HighlightingColor.Red:
				{
					textColor = Mobile.Tools.Color.FromRGB(222, 32, 16);
					highlightColor = Mobile.Tools.Color.FromRGB(247, 219, 217);
					break;
				}
				case SolvoVia.CoreFeedbackApi.Exercise.HighlightingColor.Green:
				{
					textColor = Mobile.Tools.Color.FromRGB(49, 146,8);
					highlightColor = Mobile.Tools.Color.FromRGB(211, 237, 200);
					break;
				}
				// Only Red and Green have colors; any other value throws.
				default:
					throw new ArgumentOutOfRangeException(nameof(color), color, null);
			}
			
			if(applyBackColor)
				str.SetSpan(new BackgroundColorSpan(highlightColor.ToAndroidColor()), range.Location, (range.Location + range.Length), SpanTypes.Intermediate);

			str.SetSpan(new ForegroundColorSpan(textColor.ToAndroidColor()), range.Location, (range.Location + range.Length), SpanTypes.Intermediate);

			control.TextFormatted = str;
			if(anim != null)
				control.StartAnimation(anim);
		}
		
		/// <summary>
		/// The font is applied even when the array is empty, in which case the existing text is
		/// left as is.
		/// </summary>
		public static void SetFormattedLinkedText(TextView textView, LinkedText[] linkedTexts, Context context)
		{
			FontsUtil.applyCustomFont(textView, FontsUtil.BaufraRegular);

			if (linkedTexts.Length == 0) return;
			
			Java.Lang.ICharSequence[] spanLinks = new Java.Lang.ICharSequence[linkedTexts.Length];
			for (int i = 0; i < linkedTexts.Length; i++)
			{
				spanLinks[i] = GetSpannedString(linkedTexts[i], context);
			}

			textView.TextFormatted = TextUtils.ConcatFormatted(spanLinks);
			// LinkMovementMethod is what lets the clickable spans react to taps.
			textView.MovementMethod = new LinkMovementMethod();
		}
		
		/// <summary>
		/// Example: Text "Read terms now" with LinkText "terms" gives index 5, so "Read " and "
		/// now" stay plain and only "terms" opens the URL; a link text that is not found returns
		/// null.
		/// </summary>
		public static Java.Lang.ICharSequence GetSpannedString(LinkedText linkedText, Context context)
		{
			var linkTextIndex = linkedText.Text.IndexOf(linkedText.LinkText);

			if (linkTextIndex < 0 || linkedText.LinkText.Length + linkTextIndex > linkedText.Text.Length) return null;

			var firstPart = linkedText.Text.Substring(0, linkTextIndex);
			var lastPart = linkedText.Text.Substring(linkTextIndex + linkedText.LinkText.Length);

			SpannableString beforeLinkText = CreateClickableUrlSpan(firstPart, "", context);
			SpannableString linkText = CreateClickableUrlSpan(linkedText.LinkText, linkedText.Url, context);
			SpannableString afterLinkText = CreateClickableUrlSpan(lastPart, "", context);

			return TextUtils.ConcatFormatted(beforeLinkText, linkText, afterLinkText);
		}
		
		public class LinkedText
		{
			public string Url { get; set; }
			public string LinkText { get; set; }
			public string Text { get; set; }

			public LinkedText(string text, string linkText, string url)
			{
				Url = url;
				Text = text;
				LinkText = linkText;
			}
		}
	}
}
