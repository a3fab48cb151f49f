/*
 * Draws one petal of the feedback flower as up to three nested rounded shapes that share one
 * square corner, plus a glow layer when active. Size sets the number of layers, and a Dotted petal
 * is drawn as a dashed Large outline. State picks the fill list: normal, light when active, dark
 * when deactivated. DrawPetal rebuilds every path on each call from the width fixed by
 * UpdateSizes, so state changes show on the next draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Widget;

namespace Android.Core.Sources.Practice.Widgets
{
    public abstract class PetalObject
    {
        /// <summary>
        /// The numbers matter: Small, Medium and Large equal their layer counts 1 to 3, and Dotted
        /// (0) is drawn as Large.
        /// </summary>
        public enum PetalSize { Dotted, Small, Medium, Large}

        public enum PetalState { Normal, Active, Deactivated }

        public enum ColorPalette { Normal, Active, Darker, DashedLight, ShadowColor }

        /// <summary>
        /// Width fractions of the full petal for the small and medium layers; the large layer uses
        /// 3/3, the full width.
        /// </summary>
        const float WidthProportionForSmall = 0.22f;
        const float WidthProportionForMid = 0.67f;
        const float ReferenceCoordinateSystemNumber = 50f;

        Point[][] mOrd;
        Point mStartPoint;
        float mPetalWidth;
        readonly int mSpacing;
        TextView mLabel;

        PetalState State { get; set; }
        PetalSize Size { get; set; }

        protected abstract IList<Color> NormalColors { get; }
        protected abstract IList<Color> LightColors { get; }
        protected abstract IList<Color> DarkColors { get; }
        public abstract Color DashedLightColor { get; }

        public PetalObject(int sectorWidth, int sectorHeight, int spacing, int size)
        {
            State = PetalState.Normal;
            mSpacing = spacing;
            Size = (PetalSize)size;
            UpdateSizes(sectorWidth, sectorHeight);
        }

        public void UpdateDimensions(int sectorWidth, int sectorHeight)
        {
            UpdateSizes(sectorWidth, sectorHeight);
        }

        public void DrawPetal(Canvas canvas)
        {
            foreach (var drawn in GetPath())
            {
                var paint = new Paint(PaintFlags.AntiAlias);
                paint.SetStyle(Paint.Style.Fill);
                paint.Color = drawn.ShapeColor;

                // Dotted petals are outlined with a 3-pixel stroke in 10-on, 10-off dashes instead
                // of being filled.
                if (Size == PetalSize.Dotted)
                {
                    paint.SetStyle(Paint.Style.Stroke);
                    paint.StrokeWidth = 3f;
                    paint.SetPathEffect(new DashPathEffect(new float[] {10, 10}, 0));
                }

                // Only the glow layer added for the active state is flagged as a shadow. Its
                // shadow uses the layer's own color, blurred by 20 and offset 10 up and left.
                if (drawn.IsShadow && Size != PetalSize.Dotted)
                {
                    paint.SetShadowLayer(20f, -10f, -10f, drawn.ShapeColor);
                }

                canvas.DrawPath(drawn.ShapePath, paint);
            }
        }

        private IEnumerable<ShapeConfig> GetPath()
        {
            var result = new List<ShapeConfig>();

            var size = Size;
            if(size == PetalSize.Dotted)
                size = PetalSize.Large;

            // Added first so the full-size glow is painted beneath the regular layers.
            if (State == PetalState.Active)
            {
                var config = new ShapeConfig();
                config.InitPath(mStartPoint, mOrd[(int) size - 1], GetPetalWidth((int) size), mPetalWidth);
                config.ShapeColor = LightColors.Last();
                config.IsShadow = true;
                result.Add(config);
            }

            // Goes from the largest layer down, so each smaller one is painted on top. For Medium
            // in Normal state this gives width 0.67 with NormalColors[1], then 0.22 with
            // NormalColors[0].
            for (var index = (int)size; index > 0; index--)
            {
                var config = new ShapeConfig();
                config.InitPath(mStartPoint, mOrd[index - 1], GetPetalWidth(index), mPetalWidth);
                config.ShapeColor = GetColorBySizeAndState(index);
                result.Add(config);
            }

            return result;
        }

        private Color GetColorBySizeAndState(int size)
        {
            if (size < 0 || size > 3)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Layer n uses entry n - 1 of the state's list. A dotted petal uses the last
            // NormalColors position for every layer, applied to whichever list the state selects.
            var color = size - 1;
            if (Size == PetalSize.Dotted)
                color = NormalColors.Count - 1;
            
            switch (State)
            {
                case PetalState.Normal:
                    return NormalColors[color];
                case PetalState.Active:
                    return LightColors[color];
                case PetalState.Deactivated:
                    return DarkColors[color];
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private float GetPetalWidth(int shapeSize)
        {
            var i = shapeSize;
            // The fractions are 0.22, 0.67 and 1 for layers 1 to 3; a full width of 200 gives 44,
            // 134 and 200.
            var widthProportion = i / 3f;
            if (i == 1)
            {
                widthProportion = WidthProportionForSmall;
            }

            if (i == 2)
            {
                widthProportion = WidthProportionForMid;
            }

            return mPetalWidth * widthProportion;
        }

        private void UpdateSizes(int sectorWidth, int sectorHeight)
        {
            // Full petal width is 98% of the shorter sector side; a 300 by 250 sector gives 245.
            mPetalWidth = Math.Min(sectorWidth * 0.98f, sectorHeight * 0.98f);
            mStartPoint = new Point(sectorWidth - mSpacing, sectorHeight - mSpacing);
            mOrd = new Point[3][];
            mOrd[2] = new Point[]
            {
                new Point(-sectorWidth, sectorHeight),
                new Point(sectorWidth, -sectorHeight)
            };
            mOrd[1] = new Point[]
            {
                new Point(-sectorWidth / 2, sectorHeight),
                new Point(sectorWidth, -sectorHeight / 2)
            };
            mOrd[0] = new Point[]
            {
                new Point(sectorWidth / 2, (int)(sectorHeight*1.02f)),
                new Point((int)(sectorWidth*1.02f), sectorHeight / 2)
            };
        }

        /// <summary>
        /// A state change only affects the next DrawPetal call. A label attached through
        /// SetLabelControl is recolored at once with the last entry of the matching list.
        /// </summary>
        public void Activate()
        {
            State = PetalState.Active;
            mLabel?.SetTextColor(LightColors.Last());
        }

        public void Deactivate()
        {
            State = PetalState.Deactivated;
            mLabel?.SetTextColor(DarkColors.Last());
        }

        public void RestoreDefaultState()
        {
            State = PetalState.Normal;
            mLabel?.SetTextColor(NormalColors.Last());
        }

        public void SetLabelControl(TextView view)
        {
            mLabel = view;
        }

        public class ShapeConfig
        {
            public Path ShapePath;
            public Color ShapeColor;
            public bool IsShadow;

            public void InitPath(Point startPoint, Point[] points, float shapeWidth, float fullShapeWidth)
            {
                // The outline is defined in a 50 by 50 box, with a square corner at (50, 50) and a
                // rounded lobe toward the origin.
                var scale = shapeWidth / ReferenceCoordinateSystemNumber;

                var result = new Path();
                result.MoveTo(50, 50);
                result.LineTo(33.69f, 50);
                result.CubicTo(23.48f, 49.63f, 10.57f, 45.78f, 4.3f, 39.51f);
                result.CubicTo(-5.95f, 29.26f, 4.63f, 15.74f, 10.16f, 10.17f);
                result.CubicTo(15.73f, 4.59f, 29.26f, -5.94f, 39.51f, 4.31f);
                result.CubicTo(45.78f, 10.58f, 49.63f, 23.49f, 50, 33.69f);
                result.LineTo(50, 50);
                result.Close();

                var matrix = new Matrix();
                matrix.SetTranslate(fullShapeWidth - shapeWidth, fullShapeWidth - shapeWidth);//переносим на значениие смещения
                // PreScale applies the scale before the translation. The corner (50, 50) therefore
                // lands at shapeWidth plus the offset, which equals fullShapeWidth, so every layer
                // shares that corner and smaller layers sit nested inside.
                matrix.PreScale(scale, scale);//ресайз
                result.Transform(matrix);

                ShapePath = result;
            }
        }
    }
}
