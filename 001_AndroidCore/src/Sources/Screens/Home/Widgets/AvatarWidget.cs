/*
 * Draws a circular avatar badge: a thin grey ring, a gradient progress arc that starts at the
 * bottom, a filled inner circle holding the default user image, and a shield at the bottom showing
 * the level number. Sizes and paints are built in initDrawingVars on size change, or on first draw
 * if no size change has happened yet. StartAnimation sets the target arc and level. OnDraw then
 * advances the arc a little on each frame and posts another invalidate until the target is
 * reached.
 */
using System;

using Android.Content;
using Android.Views;
using Android.Util;
using Android.Graphics;
using Android.Core.Sources.Utils;

namespace Android.Core.Sources.Screens.Home.Widgets
{
    class AvatarWidget : View
    {
        /// <summary>
        /// Static and reassigned by initDrawingVars, so every instance reads the value computed by
        /// the latest sizing of any instance.
        /// </summary>
        public static int STROKE_WIDTH = 10;

        public const int START_ANGLE = 90;
        public const int STROKE_WIDTH_TO_SHIELD_RELATION = 5;
        public const int STROKE_WIDTH_TO_SIZE_RELATION = 25;
        public const int ANIMATION_STEPS_COUNT = 60;
        public const int ANIMATION_MAX_ANGLE = 355;
        public const int ANIMATION_START_ANGLE = 5;

        Color greyColor;
        Color darkGreyColor;

        RectF mainRect;
        Paint paintProgress;
        Paint paintCircle;
        Paint paintSmallCircle;

        Paint paintShield;
        Paint paintShieldBorder;
        Paint paintText;

        Android.Graphics.Drawables.Drawable userDef;
        Path pathShield;
        Rect shieldRect;

        Rect smallCircle;
        RectF smallCircleF;

        float angle = ANIMATION_START_ANGLE;
        float animateTo = ANIMATION_MAX_ANGLE;
        float animationStepLength = ANIMATION_START_ANGLE;
        string level = "0";

        public AvatarWidget(Context context)
        : base(context)
        {
        }

        public AvatarWidget(Context context, IAttributeSet attrs)
        : this(context, attrs, 0)
        {
        }

        public AvatarWidget(Context context, IAttributeSet attrs,
        int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public void StartAnimation(float progress, int level)
        {
            // The sweep runs from 5 to at most 355 degrees. With progress 1 the target is 355 and
            // each of 60 nominal steps is (355 - 5) / 60, about 5.83 degrees. If the target is at
            // or below 5, OnDraw never advances the arc.
            animateTo = ANIMATION_MAX_ANGLE * progress;
            angle = ANIMATION_START_ANGLE;
            animationStepLength = (animateTo - angle) / ANIMATION_STEPS_COUNT;
            this.level = Java.Lang.String.ValueOf(level);

            // PostInvalidate lets this be called off the UI thread, and the redraw starts the
            // animation loop in OnDraw.
            PostInvalidate();
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            initDrawingVars();
        }

        protected override void OnDraw(Canvas canvas)
        {
            if (mainRect == null)
            {
                initDrawingVars();
            }

            canvas.DrawColor(new Color((int)darkGreyColor));

            //draw progress wheel
            canvas.Save();
            // Rotating 90 degrees about the ring's centre moves the arc's zero angle from the
            // right side to the bottom, under the shield.
            canvas.Rotate(START_ANGLE, (mainRect.Right + mainRect.Left) / 2,
            (mainRect.Bottom + mainRect.Top) / 2);
            canvas.DrawArc(mainRect, 0, 360, false, paintCircle);
            canvas.DrawArc(mainRect, 0, angle, false, paintProgress);
            canvas.Restore();

            canvas.DrawArc(smallCircleF, 0, 360, false, paintSmallCircle);

            canvas.DrawPath(pathShield, paintShield);
            canvas.DrawPath(pathShield, paintShieldBorder);

            // The baseline is pushed down by STROKE_WIDTH / 1.2 so that text of size 3 *
            // STROKE_WIDTH sits near the shield's centre.
            canvas.DrawText(level, shieldRect.ExactCenterX(), shieldRect.ExactCenterY() + STROKE_WIDTH / 1.2f, paintText);
            userDef.Draw(canvas);

            if (angle < animateTo)
            {
                // The two square-root factors multiply out to (animateTo - angle) / animateTo, so
                // the step shrinks as the arc nears its target, and the added 0.5 degrees keeps it
                // moving. First frame at progress 1: 5.83 * 350 / 355 + 0.5, about 6.25 degrees.
                // The loop stops once angle reaches or passes animateTo.
                angle += (float)((animationStepLength * System.Math.Sqrt(animateTo - angle) / System.Math.Sqrt(animateTo)) * System.Math.Sqrt(animateTo - angle) / System.Math.Sqrt(animateTo) + 0.5);
                PostInvalidate();
            }
        }

        void initDrawingVars()
        {
            greyColor = Resources.GetColor(Resource.Color.grey);
            darkGreyColor = Resources.GetColor(Resource.Color.primary_dark_grey);

            // Space is reserved below the ring for the lower half of the shield. For a 500 x 500
            // view: 500 / 25 * 5 / 2 = 50, so size = min(500, 450) = 450, STROKE_WIDTH = 18, and
            // size becomes 432.
            int size = System.Math.Min(Width, Height - Height/ STROKE_WIDTH_TO_SIZE_RELATION * STROKE_WIDTH_TO_SHIELD_RELATION / 2);

            int center = Width / 2;
            STROKE_WIDTH = size / STROKE_WIDTH_TO_SIZE_RELATION;
            size -= STROKE_WIDTH;

            // With the numbers above, centre 250 gives the rect (52, 18, 466, 432), a 414 px
            // square.
            mainRect = new RectF(center - size / 2 + STROKE_WIDTH, STROKE_WIDTH, center + size / 2, size);

            paintProgress = new Paint(PaintFlags.AntiAlias)
            {
                StrokeWidth = STROKE_WIDTH,
                StrokeJoin = Paint.Join.Round,
                StrokeCap = Paint.Cap.Round
            };
            paintProgress.SetStyle(Paint.Style.Stroke);
            var shader = new SweepGradient(mainRect.Right / 2,
                mainRect.Bottom / 2,
                Resources.GetColor(Resource.Color.gradient_start),
                Resources.GetColor(Resource.Color.gradient_end));

            paintProgress.SetShader(shader);

            paintCircle = new Paint(PaintFlags.AntiAlias) { StrokeWidth = 2, Color = greyColor };
            paintCircle.SetStyle(Paint.Style.Stroke);

            paintSmallCircle = new Paint(PaintFlags.AntiAlias) { Color = Resources.GetColor(Resource.Color.grey_darker) };
            paintSmallCircle.SetStyle(Paint.Style.Fill);

            initShield();

            paintText = new Paint(PaintFlags.AntiAlias); 
            paintText.Color = Color.White;
            paintText.TextAlign = Paint.Align.Center;
            paintText.TextSize = STROKE_WIDTH * 3;
            paintText.SetStyle(Paint.Style.Fill);

            // The inner circle and the avatar image share this rect, inset by one stroke width on
            // every side of the ring.
            smallCircle = new Rect((int)mainRect.Left + STROKE_WIDTH, (int)mainRect.Top + STROKE_WIDTH, (int)mainRect.Right - STROKE_WIDTH, (int)mainRect.Bottom - STROKE_WIDTH);
            smallCircleF = new RectF(smallCircle);

            userDef = ImageUtils.GetDrawableById(Resource.Drawable.user_def, Context);
            userDef.Bounds = this.smallCircle;
        }

        void initShield()
        {
            paintShield = new Paint(PaintFlags.AntiAlias) { Color = Resources.GetColor(Resource.Color.gradient_start) };
            paintShield.SetStyle(Paint.Style.Fill);

            // Corners of the shield outline are rounded with a radius of STROKE_WIDTH / 2.5.
            CornerPathEffect shieldEffect = new CornerPathEffect(STROKE_WIDTH / 2.5f);
            paintShield.SetPathEffect(shieldEffect);

            // Copying paintShield keeps its rounded-corner effect, so the dark outline follows the
            // same rounded path as the fill.
            paintShieldBorder = new Paint(paintShield) { Color = darkGreyColor, StrokeWidth = STROKE_WIDTH / 2.5f };
            paintShieldBorder.SetStyle(Paint.Style.Stroke);

            var centerX = (int)((mainRect.Right + mainRect.Left) / 2);
            var centerY = (int)mainRect.Bottom;

            var shieldSize = STROKE_WIDTH * STROKE_WIDTH_TO_SHIELD_RELATION;
            // The shield is a square five stroke widths wide, centred on the ring's bottom point,
            // so half of it hangs below the ring.
            shieldRect = new Rect(centerX - shieldSize / 2, centerY - shieldSize / 2, centerX + shieldSize / 2, centerY + shieldSize / 2);

            pathShield = new Path();
            pathShield.Reset();
            pathShield.MoveTo(shieldRect.Left, shieldRect.Top);
            pathShield.LineTo(shieldRect.Right, shieldRect.Top);
            // The sides run straight down for 70% of the height and then meet in a point at the
            // bottom centre.
            pathShield.LineTo(shieldRect.Right, shieldRect.Top + (shieldRect.Bottom - shieldRect.Top) * 0.7f);
            pathShield.LineTo((shieldRect.Right + shieldRect.Left) / 2f, shieldRect.Bottom);
            pathShield.LineTo(shieldRect.Left, shieldRect.Top + (shieldRect.Bottom - shieldRect.Top) * 0.7f);
            pathShield.Close();
        }
    }
}
