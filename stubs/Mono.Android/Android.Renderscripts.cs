// Stand-in for Xamarin.Android (Mono.Android): Android.Renderscripts. The intrinsic blur runs on the CPU over the
// bitmaps' pixels (a three-pass box blur, close to a Gaussian of the given radius).
using System;
using Android.Content;
using Android.Graphics;

namespace Android.Renderscripts
{
    public class RenderScript : Java.Lang.Object
    {
        RenderScript() { }
        /// <summary>
        /// Ignores the context and keeps no native state, so Destroy does nothing; Android's Create
        /// builds a RenderScript context here.
        /// </summary>
        public static RenderScript Create(Context ctx) => new RenderScript();
        public void Destroy() { }
    }

    public class Element : Java.Lang.Object
    {
        Element(int bytesPerPixel) { BytesSize = bytesPerPixel; }
        public int BytesSize { get; }
        public static Element U8_4(RenderScript rs) => new Element(4);
        public static Element U8(RenderScript rs) => new Element(1);
    }

    public class Allocation : Java.Lang.Object
    {
        Allocation(int width, int height, int[] pixels) { Width = width; Height = height; Pixels = pixels; }

        internal int Width { get; }
        internal int Height { get; }
        internal int[] Pixels { get; }

        public static Allocation CreateFromBitmap(RenderScript rs, Bitmap b)
        {
            var pixels = new int[b.Width * b.Height];
            b.GetPixels(pixels, 0, b.Width, 0, 0, b.Width, b.Height);
            return new Allocation(b.Width, b.Height, pixels);
        }

        /// <summary>
        /// When sizes differ, only the overlapping rows and columns are copied, here and in
        /// CopyFrom; Android throws on a bitmap size mismatch.
        /// </summary>
        public void CopyTo(Bitmap b) => b.SetPixels(Pixels, 0, Width, 0, 0, Math.Min(Width, b.Width), Math.Min(Height, b.Height));
        public void CopyFrom(Bitmap b) => b.GetPixels(Pixels, 0, Width, 0, 0, Math.Min(Width, b.Width), Math.Min(Height, b.Height));
        public void Destroy() { }
    }

    public abstract class Script : Java.Lang.Object
    {
    }

    public abstract class ScriptIntrinsic : Script
    {
    }

    public sealed class ScriptIntrinsicBlur : ScriptIntrinsic
    {
        Allocation input;
        float radius = 5f;

        ScriptIntrinsicBlur() { }

        /// <summary>
        /// Accepts any element, where Android throws unless the element is U8 or U8_4.
        /// </summary>
        public static ScriptIntrinsicBlur Create(RenderScript rs, Element e) => new ScriptIntrinsicBlur();

        public void SetInput(Allocation ain) => input = ain;

        public void SetRadius(float radius)
        {
            // Android throws RSIllegalArgumentException for this range; this stub throws
            // IllegalArgumentException instead.
            if (radius <= 0 || radius > 25) throw new Java.Lang.IllegalArgumentException("Radius out of range (0 < r <= 25).");
            this.radius = radius;
        }

        public void ForEach(Allocation aout)
        {
            if (input == null) throw new Java.Lang.IllegalStateException("Input not set");
            int w = Math.Min(input.Width, aout.Width), h = Math.Min(input.Height, aout.Height);
            var src = new int[w * h];
            for (int y = 0; y < h; y++) Array.Copy(input.Pixels, y * input.Width, src, y * w, w);
            // Three box passes of this half-width approximate a Gaussian with sigma = radius / 2.
            int r = Math.Max(1, (int)Math.Round(radius / 2));
            var tmp = new int[w * h];
            for (int pass = 0; pass < 3; pass++)
            {
                Box(src, tmp, w, h, r, true);
                Box(tmp, src, w, h, r, false);
            }
            for (int y = 0; y < h; y++) Array.Copy(src, y * w, aout.Pixels, y * aout.Width, w);
        }

        static void Box(int[] from, int[] to, int w, int h, int r, bool horizontal)
        {
            int lines = horizontal ? h : w, length = horizontal ? w : h;
            for (int line = 0; line < lines; line++)
            {
                for (int i = 0; i < length; i++)
                {
                    long a = 0, rr = 0, g = 0, b = 0;
                    int n = 0;
                    for (int k = Math.Max(0, i - r); k <= Math.Min(length - 1, i + r); k++)
                    {
                        int p = horizontal ? from[line * w + k] : from[k * w + line];
                        a += (p >> 24) & 0xff; rr += (p >> 16) & 0xff; g += (p >> 8) & 0xff; b += p & 0xff;
                        n++;
                    }
                    int v = (int)((a / n) << 24 | (rr / n) << 16 | (g / n) << 8 | (b / n));
                    if (horizontal) to[line * w + i] = v; else to[i * w + line] = v;
                }
            }
        }
    }
}
