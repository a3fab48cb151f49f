/*
 * Text views that take their typeface from a font asset named in XML, an italic variant that
 * shifts its drawing, and a process-wide cache of loaded typefaces. Each constructor except the
 * JNI one reads the fontName styled attribute and hands it to InitTypeface, which loads the face
 * through TypefaceCache. CurrentFontName and ItalicFontName are set during that step, and
 * ItalicFontTextView.Draw compares them to decide whether to translate the canvas.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Core.Sources.Utils;
using SolvoVia.Common;

namespace Android.Core.Sources.Widgets
{
	/// <summary>
	/// Role:	TextView with custom font
	/// </summary>
	public class CustomFontTextView : TextView
	{
		/// <summary>
		/// Set only when a fontName attribute was supplied outside edit mode; otherwise it stays
		/// null, which Draw checks before comparing.
		/// </summary>
		protected string CurrentFontName;
		protected string ItalicFontName;

		/// <summary>
		/// Used when the runtime wraps an existing Java object; InitFont does not run, so both font
		/// name fields stay null.
		/// </summary>
		public CustomFontTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public CustomFontTextView(Context context) : base(context)
		{
			InitFont(context, null);
		}

		public CustomFontTextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			InitFont(context, attrs);
		}

		public CustomFontTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			InitFont(context, attrs);
		}

		private void InitFont(Context context, IAttributeSet attrs)
		{
			ItalicFontName = Context.GetString(Resource.String.font_timesi);

			// Reads the attributes declared for this view; the typed array is recycled once the
			// font name has been taken from it.
			var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.CustomFontTextView);
			if (a != null)
			{
				string fontName = a.GetString(Resource.Styleable.CustomFontTextView_fontName);
				InitTypeface(fontName);
				a.Recycle();
			}
		}

		private void InitTypeface(string fontName)
		{
			// Skipping in edit mode keeps the layout preview from loading asset fonts; with no
			// fontName the default typeface stays.
			if (IsInEditMode || fontName == null)
				return;

			CurrentFontName = fontName;
			// Italic font has incorrect metrics, so need to handle it this way
            if (CurrentFontName.Equals(ItalicFontName))
            {
                SetTypeface(TypefaceCache.GetTypeface(CurrentFontName, Context), TypefaceStyle.Italic);
            }
            else
            {
                Typeface = TypefaceCache.GetTypeface(CurrentFontName, Context);
            }
		}
	}

	public class ItalicFontTextView : CustomFontTextView
	{
		private int mPaddingLeft;
		private int mPaddingBottom;

		public ItalicFontTextView(Context context) : base(context) { }
		public ItalicFontTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ItalicFontTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public void SetItalicPaddings(int paddingLeftDp, int paddingBottomDp)
		{
			// Values are dp and stored as given; Draw converts them to pixels on every pass, and
			// nothing here requests a redraw.
			mPaddingLeft = paddingLeftDp;
			mPaddingBottom = paddingBottomDp;
		}

		public override void Draw(Canvas canvas)
		{
			if (CurrentFontName != null && CurrentFontName.Equals(ItalicFontName) && !Text.IsNullOrEmpty())
			{
                int paddingLeft = Utils.Utils.DpToPx(Context, mPaddingLeft);
                int paddingBottom = Utils.Utils.DpToPx(Context, mPaddingBottom);

				canvas.Save();

				var contentWidth = canvas.Width;
				var textWidth = Paint.MeasureText(Text);

				// Example: a canvas 300 px wide and text 200 px wide give -(100)/2 = -50, moving
				// the drawing 50 px left; text at least as wide as the canvas is not shifted.
				var globalOffset = textWidth >= contentWidth ? 0 : -(contentWidth - textWidth) / 2f;

				// Continuing the example, a 4 dp left padding at density 2 is 8 px, so the net
				// horizontal shift is -42 px; Save and Restore keep the translation from affecting
				// later drawing.
				canvas.Translate(globalOffset + paddingLeft, paddingBottom);
				base.Draw(canvas);

				canvas.Restore();
			}
			else
			{
				base.Draw(canvas);
			}
		}
	}

	/// <summary>
	/// Role:	Utility class to cache already loaded typefaces 
	/// </summary>

	public static class TypefaceCache
	{
		/// <summary>
		/// Keyed by asset path; each font is created once and then reused for the rest of the
		/// process, with no eviction.
		/// </summary>
		static readonly System.Collections.Generic.Dictionary<string, Typeface> FontMap = new System.Collections.Generic.Dictionary<string, Typeface>();

		public static Typeface GetTypeface(string fontName, Context context)
		{
			if (FontMap.ContainsKey(fontName))
				return FontMap[fontName];
			
			Typeface typeface = Typeface.CreateFromAsset (context.Assets, fontName);
			FontMap [fontName] = typeface;
			return typeface;
		}
	}
}
