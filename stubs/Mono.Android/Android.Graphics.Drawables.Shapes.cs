// Stand-in for Xamarin.Android (Mono.Android): Android.Graphics.Drawables.Shapes. Plain: shapes keep their size; Draw draws nothing.
using System;

namespace Android.Graphics.Drawables.Shapes
{
    public abstract class Shape : Java.Lang.Object
    {
        public float Width { get; private set; }
        public float Height { get; private set; }
        public void Resize(float width, float height) { Width = width; Height = height; OnResize(width, height); }
        protected virtual void OnResize(float width, float height) { }
        public abstract void Draw(Canvas canvas, Paint paint);
    }
    public class RectShape : Shape { public override void Draw(Canvas canvas, Paint paint) { } }
    public class OvalShape : RectShape { }
    public class RoundRectShape : RectShape { public RoundRectShape(float[] outerRadii, RectF inset, float[] innerRadii) { } }
}
