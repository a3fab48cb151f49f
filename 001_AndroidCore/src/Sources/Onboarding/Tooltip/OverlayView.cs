/*
 * Dims the whole view with translucent black and cuts a transparent oval around an anchor
 * rectangle, so the anchor stays visible under the overlay. The mask is painted once into a cached
 * bitmap on draw. It is discarded on every layout so that it is rebuilt at the new size.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Core.Sources.Onboarding.Tooltip
{
	class OverlayView : View
	{
		private readonly float offset;
		private Bitmap bitmap;
		private RectF mAnchorRect;

		static readonly int mDefaultOverlayCircleOffsetRes = Resource.Dimension.simpletooltip_overlay_circle_offset;
		static readonly int mDefaultOverlayAlphaRes = Resource.Integer.simpletooltip_overlay_alpha;

		public OverlayView(Context context, RectF anchorRect) : base(context)
		{
			mAnchorRect = anchorRect;
			offset = context.Resources.GetDimension(mDefaultOverlayCircleOffsetRes);
		}

		public override bool IsInEditMode
		{
			get { return true; }
		}

		protected override void DispatchDraw(Canvas canvas)
		{
			base.DispatchDraw(canvas);
			if (bitmap == null)
			{
				createWindowFrame();
			}
			canvas.DrawBitmap(bitmap, 0, 0, null);
		}

		private void createWindowFrame()
		{
			bitmap = Bitmap.CreateBitmap(MeasuredWidth, MeasuredHeight, Bitmap.Config.Argb8888);
			Canvas osCanvas = new Canvas(bitmap);

			RectF outerRectangle = new RectF(0, 0, MeasuredWidth, MeasuredHeight);

			Paint mOverlayPaint = new Paint(PaintFlags.AntiAlias);
			mOverlayPaint.Color = Color.Black;
			mOverlayPaint.AntiAlias = true;
			mOverlayPaint.Alpha = Resources.GetInteger(mDefaultOverlayAlphaRes);

			osCanvas.DrawRect(outerRectangle, mOverlayPaint);

			mOverlayPaint.Color = Color.Transparent;
			// SrcOut keeps the source only where the destination is empty, and the source here is
			// transparent, so every pixel under the oval ends fully transparent.
			mOverlayPaint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcOut));

			var position = TooltipUtils.calcRectInWindow(this);

			// Converts the anchor's left and top into this view's coordinates. For example, anchor
			// left 100 in a view at left 0, with offset 8 and width 50, gives an oval from 92 to
			// 158.
			float anchorCenterX = mAnchorRect.Left - position.Left;
			float anchorCenterY = mAnchorRect.Top - position.Top;

			RectF innerCircle = new RectF(
				anchorCenterX - offset,
				anchorCenterY - offset,
				anchorCenterX + mAnchorRect.Width() + offset,
				anchorCenterY + mAnchorRect.Height() + offset);
			osCanvas.DrawOval(innerCircle, mOverlayPaint);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			base.OnLayout(changed, l, t, r, b);
			if (bitmap != null && !bitmap.IsRecycled)
			{
				bitmap.Recycle();
			}
			bitmap = null;
		}
	}
}
