/*
 * Provides an ImageView that, on its first draw, replaces its bitmap with a blurred copy.
 * BlurRenderScript first copies the source into an ARGB_8888 bitmap, because the intrinsic blur is
 * created for four 8-bit channels per pixel. It then runs ScriptIntrinsicBlur into a new bitmap of
 * the same size and destroys the RenderScript context.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Renderscripts;
using Android.Util;
using Android.Widget;
using Exception = System.Exception;


namespace Android.Core.Sources.Widgets
{
	public class BlurImageView : ImageView
	{
        private Bitmap blurred;
        public BlurImageView(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public BlurImageView(Context context) : base(context)
        {
        }

        public BlurImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public BlurImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public BlurImageView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        private void MakeBlur()
        {
            // The image must be a BitmapDrawable: a drawable of another type makes this cast
            // throw, and a missing drawable leaves the view unblurred.
            var drawable = (BitmapDrawable)Drawable;
            if (drawable == null)
            {
                return;
            }

            var bitmap = drawable.Bitmap;
            blurred = BlurRenderScript(Context, bitmap, 25);
            SetImageBitmap(blurred);
            bitmap = null;
        }

        protected override void OnDraw(Canvas canvas)
        {
            // blurred is set only once. Setting the blurred bitmap triggers another draw, but that
            // draw skips this step, and later images set on the view are drawn unblurred.
            if (blurred == null)
            {
                MakeBlur();
            }

            base.OnDraw(canvas);
        }

        public static Bitmap BlurRenderScript(Context context, Bitmap smallBitmap, int radius)
        {
            try
            {
                // If the copy fails, the error is logged and the original bitmap is blurred as it
                // is.
                smallBitmap = RGB565toARGB888(smallBitmap);
            }
            catch (Exception e)
            {
                Android.Util.Log.Error("BluredImageView", "Error bluring:", new object[] { e });
            }

            // Output bitmap of the same size; the blur writes into its allocation, and CopyTo
            // moves the result back into the bitmap.
            Bitmap bitmap = Bitmap.CreateBitmap(smallBitmap.Width, smallBitmap.Height, Bitmap.Config.Argb8888);
            RenderScript renderScript = RenderScript.Create(context);
            Allocation blurInput = Allocation.CreateFromBitmap(renderScript, smallBitmap);
            Allocation blurOutput = Allocation.CreateFromBitmap(renderScript, bitmap);

            ScriptIntrinsicBlur blur = ScriptIntrinsicBlur.Create(renderScript, Element.U8_4(renderScript));
            blur.SetInput(blurInput);
            blur.SetRadius(radius); // radius must be 0 < r <= 25
            blur.ForEach(blurOutput);

            blurOutput.CopyTo(bitmap);
            // Destroying the context after the copy frees its native resources; the returned
            // bitmap stays valid.
            renderScript.Destroy();
            return bitmap;
        }

        /// <summary>
        /// Reads all pixels as packed ARGB ints and writes them into a new ARGB_8888 bitmap of the
        /// same size. This conversion runs whatever the source format is.
        /// </summary>
        private static Bitmap RGB565toARGB888(Bitmap img)
        {
            int width = img.Width;
            int height = img.Height;
            int[] pixels = new int[width * height];

            img.GetPixels(pixels, 0, width, 0, 0, width, height);
            Bitmap result = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            result.SetPixels(pixels, 0, result.Width, 0, 0, result.Width, result.Height);

            return result;
        }
    }
}
