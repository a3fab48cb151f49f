/*
 * Draws a filled single-colour triangle that points in one of four gravity directions and is
 * scaled to the drawable's bounds, for use as a tooltip arrow. The path is rebuilt whenever the
 * bounds or direction change. If neither has happened yet, it is built on first draw.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Core.Sources.Onboarding.Tooltip
{
	class ArrowDrawable : ColorDrawable
	{
		private readonly Color mBackgroundColor;
		public GravityFlags mDirection;

		private Path mPath;
		private readonly Paint mPaint = new Paint(PaintFlags.AntiAlias);

		public ArrowDrawable(int foregroundColor, GravityFlags direction)
		{
			mBackgroundColor = Color.Transparent;
			mPaint.Color = new Color(foregroundColor);
			mDirection = direction;
		}

		public void SetDirection(GravityFlags direction)
		{
			mDirection = direction;
			updatePath(Bounds);
		}

		public override int Alpha
		{
			set
			{
				mPaint.Alpha = value;
			}
		}

		public override Color Color
		{
			set
			{
				mPaint.Color = new Color((int)value);
			}
		}

		public override int Opacity
		{
			get
			{
				if (mPaint.ColorFilter != null)
				{
					return (int)Format.Translucent;
				}

				// Reads alpha from the top byte of the ARGB colour. The mask undoes sign
				// extension, so opaque 0xFF000000, a negative int, shifts to -1 and masks to 255.
				// Only 255 reports Opaque.
				var alpha = ((int)mPaint.Color >> 24) & 0xFF;
				switch (alpha)
				{
					case 0:
						return (int)Format.Translucent;
					case 255:
						return (int)Format.Opaque;
					default:
						return (int)Format.Translucent;
				}
			}
		}

		public void SetColorFilter(ColorFilter colorFilter)
		{
			mPaint.SetColorFilter(colorFilter);
		}

		protected override void OnBoundsChange(Rect bounds)
		{
			base.OnBoundsChange(bounds);

			updatePath(bounds);
		}

		private void updatePath(Rect bounds)
		{
			// Points use only width and height from the origin and ignore the bounds' offset. Left
			// and Right put the tip at the middle of that edge, Bottom puts it at the top centre
			// and Top at the bottom centre. For example, Top on 20x10 gives (0,0), (10,10),
			// (20,0). Any other direction leaves an empty path.
			mPath = new Path();
			switch (mDirection)
			{
				case GravityFlags.Left:
					mPath.MoveTo(bounds.Width(), bounds.Height());
					mPath.LineTo(0, bounds.Height() / 2);
					mPath.LineTo(bounds.Width(), 0);
					mPath.LineTo(bounds.Width(), bounds.Height());
					break;

				case GravityFlags.Bottom:
					mPath.MoveTo(0, bounds.Height());
					mPath.LineTo(bounds.Width() / 2, 0);
					mPath.LineTo(bounds.Width(), bounds.Height());
					mPath.LineTo(0, bounds.Height());
					break;

				case GravityFlags.Right:
					mPath.MoveTo(0, 0);
					mPath.LineTo(bounds.Width(), bounds.Height() / 2);
					mPath.LineTo(0, bounds.Height());
					mPath.LineTo(0, 0);
					break;

				case GravityFlags.Top:
					mPath.MoveTo(0, 0);
					mPath.LineTo(bounds.Width() / 2, bounds.Height());
					mPath.LineTo(bounds.Width(), 0);
					mPath.LineTo(0, 0);
					break;
			}

			mPath.Close();
		}

		public override void Draw(Canvas canvas)
		{
			canvas.DrawColor(mBackgroundColor);

			if (mPath == null)
			{
				updatePath(Bounds);
			}

			canvas.DrawPath(mPath, mPaint);
		}
	}
}
