/*
 * A seek bar that draws its progress as a percentage label following the thumb. OnDraw sizes the
 * text to the view height, centers it on the thumb's x position and keeps it within the view's
 * width. SetFont and SetTextEnabled only change state that the next draw reads.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Core.Sources.Widgets
{

    public class ProgressSeekBar : SeekBar
    {

	    private Paint textPaint;
	    private readonly Rect textBounds = new Rect();
	    private string text = "";
	    private bool textEnabled = true;

        protected ProgressSeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            init();
        }

        public ProgressSeekBar(Context context) : base(context)
        {
            init();
        }

        public ProgressSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            init();
        }

        public ProgressSeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            init();
        }

        public ProgressSeekBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            init();
        }



    private void init()
	    {
		    textPaint = new Paint ();
		    textPaint.Color = Context.Resources.GetColor(Resource.Color.statistic_primary_color);
	    }


	    public void SetFont(Typeface font)
	    {
		    textPaint.SetTypeface (font);
	    }

	    public void SetTextEnabled(bool enabled)
	    {
		    textEnabled = enabled;
	    }

		protected override void OnDraw(Canvas canvas) {
			base.OnDraw (canvas);
			if (textEnabled == false) {
				return;
			}
			text = Progress.ToString () + "%";
			// The text height follows the view height.
			textPaint.TextSize = Height;
			textPaint.GetTextBounds (text, 0, text.Length, textBounds);
			// Example: Width 400, Max 100 and Progress 50 put the thumb at x 200; a label 60 px
			// wide then spans 170 to 230.
			float thumbPosX = ((float)Width / Max) * Progress;
			float start = thumbPosX - textBounds.CenterX();
			float end = thumbPosX + textBounds.CenterX();
			if (start < 0) {
				start = 0;
			}
			// At Progress 100 the thumb sits at 400 and the label would end at 430, so start moves
			// 30 px left to 340 and the right edge lands on Width.
			if (end > Width) {
				start -= end - Width;
			}

			// CenterY of text bounds is negative because the text sits above the baseline, so
			// subtracting it lowers the baseline until the text is centered vertically.
			float posY = (Height / 2) - textBounds.CenterY();

			canvas.DrawText (text, start, posY, textPaint);
		}

	}

}
