/*
 * Draws four petals over a hexagon bitmap in a square view, and a tap on a quadrant activates one
 * petal. ReloadData copies four scores from the model, builds the petal objects and resets them.
 * OnSizeChanged keeps the petals sized to half the view's width and height. OnDraw draws each
 * petal and turns the canvas a quarter turn about the centre before the next one. Listeners hear
 * of changes through OnActiveChange, which reports index -1 and the default text colour when no
 * petal is active.
 */
using System;
using System.Drawing;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.Provider;
using Android.Util;
using Android.Views;
using Mobile.Statistics;
using Android.Core.Sources.Utils.Extension;
using Android.Core.Sources.Practice.Widgets;
using Color = Android.Graphics.Color;
using PointF = Android.Graphics.PointF;

namespace Android.Core.Sources.Statistics
{
	public class FibuView : View
	{
		public delegate void ChangePetalDelegate(string message, Color textColorActive, int index);

		/// <summary>
		/// Event triggered when any petal has changed its status from active to inactive.
		/// </summary>
		public event ChangePetalDelegate OnActiveChange;

		public bool UserInteractionEnabled { get; set; }

		private readonly Color mDefaultTextColor = new Color(165, 158, 135);
		private int mSectorWidth;
		private int mSectorHeight;
		public int FluencyPetals;
		public int SpellingPetals;
		public int GrammarPetals;
		public int SemanticsPetals;
		private PetalObject[] mFourPetals;
		private string mGeneralMessage;
		private readonly Context mContext;

		private Bitmap mHexagonBitmap;

		public FibuView(Context context) : base(context)
		{
			mContext = context;
			UserInteractionEnabled = true;
		}

		public FibuView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			mContext = context;
			UserInteractionEnabled = true;
		}

		/// <summary>
		/// Setup an array of petals from predefined numbers.
		/// </summary>
		private void SetupPetalArray()
		{
		    // A 3dp outline is converted to pixels for the screen. The petals get the sector size
		    // known at this point, which is 0 before the first layout until OnSizeChanged updates
		    // them.
		    var outlineStrokeWidth = (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, 3, Resources.DisplayMetrics);
		    // The array order is also the draw order and the index that touches and ActivatePetal
		    // use.
		    mFourPetals = new PetalObject[4];
		    mFourPetals[0] = new SpellingPetal(mSectorWidth, mSectorHeight, outlineStrokeWidth, SpellingPetals);
		    mFourPetals[1] = new GrammarPetal(mSectorWidth, mSectorHeight, outlineStrokeWidth, GrammarPetals);
		    mFourPetals[2] = new MeaningPetal(mSectorWidth, mSectorHeight, outlineStrokeWidth, SemanticsPetals);
		    mFourPetals[3] = new WordChoicePetal( mSectorWidth, mSectorHeight, outlineStrokeWidth, FluencyPetals);

		    mHexagonBitmap = BitmapFactory.DecodeResource(Resources, Resource.Drawable.hexfeebu);
            OnActiveChange?.Invoke(mGeneralMessage, mDefaultTextColor, -1);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The height spec is ignored, so the view is square with a side equal to the width
            // spec's size.
            var size = MeasureSpec.GetSize(widthMeasureSpec);
            SetMeasuredDimension(size, size);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            mSectorWidth = w / 2;
            mSectorHeight = h / 2;
            if (mFourPetals != null)
            {
                foreach (var petal in mFourPetals)
                {
                    petal.UpdateDimensions(mSectorWidth, mSectorHeight);
                }
            }
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            canvas.Save();

            var drawableBounds = new Rectangle((int)(Width * 0.05), 0, Width - (int)(Width*0.05), Height);

            var bounds = new Rect(drawableBounds.Left,
                                drawableBounds.Top,
                                drawableBounds.Width,
                                drawableBounds.Height);
		    if (mHexagonBitmap != null && !mHexagonBitmap.IsDisposed())
		    {
		        canvas.DrawBitmap(mHexagonBitmap, null, bounds, null);
            }

		    if (mFourPetals != null)
		    {
		        for (var i = 0; i < mFourPetals.Length; i++)
		        {
		            var petal = mFourPetals[i];

		            // An ObjectDisposedException from a petal is swallowed and the loop moves on
		            // to the next petal.
		            try
		            {
		                petal.DrawPetal(canvas);
		            }
		            catch (ObjectDisposedException)
		            {
		                continue;
		            }

		            // Positive degrees turn clockwise on Android's canvas. This clockwise order
		            // matches OnTouchEvent's clockwise index order.
		            canvas.Rotate(90, mSectorWidth, mSectorHeight);
		        }
            }

            canvas.Restore();
		}

	    public void ReloadData(ValmetraViewModel model)
		{
			// A null model keeps the earlier scores and message, but the petals are still rebuilt
			// and reset.
			if (model != null)
			{
				mGeneralMessage = "";
				FluencyPetals = model.FluencyValue;
				SpellingPetals = model.SpellingValue;
				GrammarPetals = model.GrammarValue;
				SemanticsPetals = model.SemanticValue;
			}

			SetupPetalArray();
			RestoreDefaultState();
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			var touched = new PointF(e.GetX(), e.GetY());

			if (e.Action == MotionEventActions.Down && UserInteractionEnabled)
			{
				int index;
				// Quadrants around the centre map clockwise: 0 top-left, 1 top-right, 2
				// bottom-right, 3 bottom-left. On a 400px view, a tap at (300, 50) picks 1. Only
				// Down events are handled.
				if (touched.X < mSectorWidth && touched.Y < mSectorHeight)
					index = 0;
				else if (touched.X < mSectorWidth)
					index = 3;
				else if (touched.Y < mSectorHeight)
					index = 1;
				else
					index = 2;

				ActivatePetal(index);
				return true;
			}
			return false;
		}

		public void ActivatePetal(int index)
		{
			// An index outside 0 to 3 deactivates every petal and raises no event.
			if (!UserInteractionEnabled || mFourPetals == null)
				return;

			for (var i = 0; i < mFourPetals.Length; i++)
			{
				if (i == index)
				{
					mFourPetals[i].Activate();
					OnActiveChange?.Invoke(string.Empty, mFourPetals[i].DashedLightColor, index);
				}
				else
					mFourPetals[i].Deactivate();
			}
			Invalidate();
		}

		public void RestoreDefaultState()
		{
			// Needs the petal array that ReloadData builds through SetupPetalArray.
			foreach (var petal in mFourPetals)
			{
				petal.RestoreDefaultState();
			}
			Invalidate();
            OnActiveChange?.Invoke(mGeneralMessage, mDefaultTextColor, -1);
        }
	}
}
