/*
 * Loads bitmaps sized to a view and puts them on it, and also looks up, tints and animates
 * drawables. SetAdjustedBitmap resolves a path to a drawable resource when one matches and
 * otherwise treats it as a file. Both routes first ask the shared ImageCacheHelper, keyed by the
 * resource id as text or by the file path. On a miss they decode a down-sampled bitmap, store it
 * and apply it. A bitmap goes to an ImageView as its image and to any other view as its
 * background.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.OS;
using Android.Support.V4.Content.Res;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Resource = Android.Core.Resource;
using Path = System.IO.Path;
using Mobile.Tools;


namespace Android.Core.Sources.Utils
{
    public static class ImageUtils
    {
        private const string TAG = "ImageUtils";

		/// <summary>
		/// Decodes in two passes: the first only reads the image bounds so ImageLoader can pick a
		/// sample factor for the requested size, and the second decodes the pixels with it. Rgb565
		/// stores 2 bytes per pixel instead of 4, so a 1000x1000 bitmap takes about 2 MB rather
		/// than 4 MB, and dithering softens the lost color depth.
		/// </summary>
		public static async Task<Bitmap> DecodeSampledBitmapFromResource(Context c, int resId, int reqWidth, int reqHeight, bool useRgb565 = false)
        {
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            await BitmapFactory.DecodeResourceAsync(c.Resources, resId, options);

            options.InSampleSize = ImageLoader.CalculateInSampleSize(options, reqWidth, reqHeight);

            options.InJustDecodeBounds = false;

            if (Utils.Is480_800(c) | useRgb565)
            {
                options.InPreferredConfig = Bitmap.Config.Rgb565;
                options.InDither = true;
            }
            return await BitmapFactory.DecodeResourceAsync(c.Resources, resId, options);
        }
        /// <summary>
        /// Uses the same two-pass decode as the resource version, reading from a file path.
        /// </summary>
        public static async Task<Bitmap>  DecodeSampledBitmapFromFile(Context c, string file, int reqWidth, int reqHeight, bool useRgb565 = false)
        {
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            await BitmapFactory.DecodeFileAsync(file, options);

            options.InSampleSize = ImageLoader.CalculateInSampleSize(options, reqWidth, reqHeight);

            options.InJustDecodeBounds = false;

            if (Utils.Is480_800(c) | useRgb565)
            {
                options.InPreferredConfig = Bitmap.Config.Rgb565;
                options.InDither = true;
            }
            return await BitmapFactory.DecodeFileAsync(file, options);
        }

        /// <summary>
        /// A non-zero id selects the packaged drawable, and 0 sends filePath down the file route.
        /// </summary>
        public static void SetAdjustedBitmap(View imageView, string filePath, bool ignoreCache, int scale = 1)
        {
            int drawableId = Utils.ImagePathToDrawableId(imageView.Context, filePath);

            if (drawableId != 0)
            {
                SetAdjustedBitmapFromResourcesOrFromCache(imageView, drawableId, ignoreCache);
            }
            else
            {
                SetAdjustedBitmapFromFileOrFromCache(imageView, filePath, ignoreCache);
            }
        }

        public static void SetAdjustedBitmapFromResourcesOrFromCache(View iv, int resId, bool ignoreCache, int scale = 1)
        {
            var cache = ImageCacheHelper.GetInstance();
            // ignoreCache skips both this lookup and the later store.
            Bitmap bmp = ignoreCache ? null : cache.GetBitmapFromMemCache(resId.ToString());

            if (bmp != null)
            {
                ApplyBitmapToViewByViewType(iv, bmp);
            }
            else
            {
                // The decode is queued on the view's message queue and reads Width and Height when
                // it runs, so a scale of 2 on a 300x200 view requests 150x100.
                iv.Post(async () =>
                {
                    bmp = await DecodeSampledBitmapFromResource(iv.Context, resId, iv.Width / scale, iv.Height / scale, true);
                    if (!ignoreCache)
                    {
                        cache.AddBitmapToMemoryCache(resId.ToString(), bmp);
                    }
                    ApplyBitmapToViewByViewType(iv, bmp);
                });
            }
        }

        public static void SetAdjustedBitmapFromFileOrFromCache(View iv, string filePath, bool ignoreCache, bool hideImage=false, Action onFinish = null)
        {
            Bitmap bmp;
            var cache = ImageCacheHelper.GetInstance();
            bmp = ignoreCache ? null : cache.GetBitmapFromMemCache(filePath);


            if (bmp != null)
            {
                ApplyBitmapToViewByViewType(iv, bmp);
                // On a cache hit the bitmap is shown at once and onFinish runs without any fade.
                onFinish?.Invoke();
            }
            else
            {
                iv.Post(async() =>
                {
                    bmp = await DecodeSampledBitmapFromFile(iv.Context, filePath, iv.Width, iv.Height);
                    if (!ignoreCache)
                    {
                        ImageCacheHelper.GetInstance().AddBitmapToMemoryCache(filePath, bmp);
                    }
                    ApplyBitmapToViewByViewType(iv, bmp);
                    // After a decode the view fades in, or, when nothing could be decoded and
                    // hideImage is set, fades out to Gone; onFinish runs when that fade ends.
                    if (bmp == null && hideImage)
                    {
                        SetVisibilityWithAnimation(iv, false, onFinish);
                    }
                    else
                    {
                        SetVisibilityWithAnimation(iv, true, onFinish);
                    }
                });
            }
        }

        public static async Task TryLoadImageAsync(Task<Mobile.Tools.File> atask, View cover, bool isCoverNotBackground, 
            bool ignoreCache)
        {
            string path = "";
            // The placeholder depends on whether the target is a cover or a background.
            int defaultId = isCoverNotBackground ? Resource.Drawable.no_cover : Resource.Drawable.no_cover_background;
            try
            {
                path = (await atask).Path;
				SetAdjustedBitmapFromFileOrFromCache(cover, path, ignoreCache);
            }
            catch (Exception)
            {
                // Falls back to the placeholder only while no path was obtained, such as when the
                // task fails; once a non-empty path was read, an error leaves the view unchanged.
                if (String.IsNullOrEmpty(path))
                {
					SetAdjustedBitmapFromResourcesOrFromCache(cover, defaultId, ignoreCache);
                }
            }
        }

        public static int GetDrawableIdByName(string name, Context context)
        {
            if (context == null)
            {
                return 0;
            }
            // GetIdentifier returns 0 when no drawable has that name.
            return context.Resources.GetIdentifier(name, "drawable", context.PackageName);
        }

        public static Drawable GetDrawableById(int id, Context context)
        {
            if ((context == null) || (id == 0))
            {
                return null;
            }
            // API 21 added the theme-aware overload, so older versions use the one without a
            // theme.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                return context.Resources.GetDrawable(id, context.Theme);
            }
            else
            {
                return context.Resources.GetDrawable(id);
            }
        }

        public static Drawable GetFlagDrawableByName(string name, Context context)
        {
            int resourceId = GetDrawableIdByName(name, context);
            if (resourceId > 0)
            {
                return GetDrawableById(resourceId, context);
            }
            return null;
        }

        public static Drawable GetFlagDrawableByFilePathName(string name, Context context)
        {
            // Only the bare file name is matched, so "images/abc.png" looks up "abc", and a name
            // with no drawable falls back to null_flag.
            int resourceId = GetDrawableIdByName(Path.GetFileNameWithoutExtension(name), context);
            return GetDrawableById(resourceId > 0 ? resourceId : Resource.Drawable.null_flag, context);
        }

        public static Drawable GetBackNavigationImage(Resources resources)
        {
            Drawable backButtonDrawable;
            if (Utils.IsLollipopOrAbove())
            {
                backButtonDrawable = ResourcesCompat.GetDrawable(resources, Resource.Drawable.abc_ic_ab_back_material, null);
            }
            else
            {
                backButtonDrawable = ResourcesCompat.GetDrawable(resources, Resource.Drawable.back_navigation_button, null);
            }
            return backButtonDrawable;
        }

        /// <summary>
        /// Each color channel becomes 255 minus its value while alpha is kept, so red 200 becomes
        /// 55 and a transparent pixel stays transparent.
        /// </summary>
        private static readonly float[] ColorMatrixNegative = new float[]
        {
            -1,  0,  0, 0, 255, // red
            0, -1,  0, 0, 255, // green
            0,  0, -1, 0, 255, // blue
            0,  0,  0, 1,   0  // alpha
        };

        /// <summary>
        /// Inverts image form full white to back white B to W and transparent to transparent T to T
        /// </summary>
        public static Drawable InvertColors(Drawable drawable)
        {
            var filter = new ColorMatrixColorFilter(ColorMatrixNegative);
            drawable.SetColorFilter(filter);
            return drawable;
        }

        /// <summary>
        /// Creates new drawable by tinting all not transparent areas to selected color
        /// </summary>
        public static Drawable RepaintWithColor(Drawable drawable, Android.Graphics.Color color)
        {
            var mode = PorterDuff.Mode.SrcAtop;
            // Mutate gives the drawable its own state so the tint does not reach other drawables
            // loaded from the same resource. SrcAtop keeps each pixel's alpha and paints the color
            // only where the image is not transparent.
            drawable.Mutate().SetColorFilter(color, mode);
            return drawable;
        }
        public static void SetBitmapAsBackground(View view, Bitmap bitmap)
        {
            view.Background = new BitmapDrawable(view.Context.Resources, bitmap);
        }

        private static void ApplyBitmapToViewByViewType(View v, Bitmap bmp)
        {
            if (v is ImageView)
            {
                ((ImageView) v).SetImageBitmap(bmp);
            }
            else
            {
                SetBitmapAsBackground(v, bmp);
            }
        }

        public static void SetVisibilityWithAnimation(this View view, bool visible, Action onAnimationEnd = null)
        {
            // Fades alpha from 0 to 1 or from 1 to 0 over 200 ms. Visibility changes only when the
            // fade ends, so a view being hidden keeps its space until then.
            var animation = new AlphaAnimation(visible ? 0 : 1, visible ? 1 : 0)
            {
                Duration = 200
            };
            animation.AnimationEnd += (sender, e) =>
            {
                view.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
                onAnimationEnd?.Invoke();
            };
            view.StartAnimation(animation);
        }
    }
}
