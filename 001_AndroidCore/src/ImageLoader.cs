/*
 * Shrinks and rotates bitmaps for display. The byte-array and URI overloads of LowResolutionBitmap
 * decode twice: first only the bounds, which CalculateInSampleSize turns into a power-of-two
 * sample size, then the pixels at that reduced size. The bitmap overload scales an image that is
 * already decoded. RotateImageIfNeeded turns an image upright using the EXIF orientation stored in
 * the file at the URI's path.
 */
using System;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Java.IO;
using Mobile.Chat;
using Android.Media;
using Android.Net;

namespace Android.Core
{
    public static class ImageLoader
    {
        /// <summary>
        /// A requested size of zero turns off the pre-check on that side. Example: a 4000x3000
        /// image with 1000x1000 requested gives halves of 2000 and 1500. Since 1500/1 &gt;= 1000,
        /// the size doubles to 2; then 1500/2 = 750 stops the loop, so 2 is returned and the image
        /// decodes at 2000x1500.
        /// </summary>
        public static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            // Raw height and width of image
            var height = (float)options.OutHeight;
            var width = (float)options.OutWidth;
            double inSampleSize = 1d;

            if (height > reqHeight && reqHeight != 0
                || width > reqWidth && reqWidth != 0)
            {
                var halfHeight = (int)(height / 2);
                var halfWidth = (int)(width / 2);

                // Calculate the largest inSampleSize value that is a power of 2 and keeps both
                // height and width larger than the requested height and width.
                while ((halfHeight / inSampleSize) >= reqHeight
                       && (halfWidth / inSampleSize) >= reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return (int)inSampleSize;
        }

        public static Bitmap LowResolutionBitmap(byte[] imageArray, int maxWidthHeight)
        {
            var options = new BitmapFactory.Options
            {
                InJustDecodeBounds = true
            };

            // With InJustDecodeBounds set, this call only fills OutWidth and OutHeight.
            BitmapFactory.DecodeByteArray(imageArray, 0, imageArray.Length, options);

            var sampleSize = CalculateInSampleSize(options, maxWidthHeight, maxWidthHeight);

            options.InJustDecodeBounds = false;
            options.InSampleSize = sampleSize;

            return BitmapFactory.DecodeByteArray(imageArray, 0, imageArray.Length, options);
        }

        /// <summary>
        /// Fits the longer side to maxWidthHeight and keeps the aspect ratio; for example,
        /// 2000x1000 with 500 gives a ratio of 0.25 and a size of 500x250. Smaller images keep
        /// their size but still pass through CreateScaledBitmap.
        /// </summary>
        public static Bitmap LowResolutionBitmap(Bitmap bitmap, int maxWidthHeight)
        {
            //Resize bitmap
            var height = bitmap.Height;
            var width = bitmap.Width;

            if (height > maxWidthHeight || width > maxWidthHeight)
            {
                var ratio = (float)maxWidthHeight / (height > width ? height : width);

                height = (int)(height * ratio);
                width = (int)(width * ratio);
            }

            return Bitmap.CreateScaledBitmap(bitmap, width, height, false);
        }

        public static Bitmap LowResolutionBitmap(Android.Net.Uri uri, ContentResolver c, int maxWidthHeight)
        {
            var options = new BitmapFactory.Options
            {
                InJustDecodeBounds = true
            };

            // Each decode opens its own stream, because the bounds pass reads from the first one.
            BitmapFactory.DecodeStream(c.OpenInputStream(uri), null, options);

            var sampleSize = CalculateInSampleSize(options, maxWidthHeight, maxWidthHeight);

            options.InJustDecodeBounds = false;
            options.InSampleSize = sampleSize;

            return BitmapFactory.DecodeStream(c.OpenInputStream(uri), null, options);
        }

        /// <summary>
        /// Recycles the input after copying it, so the caller must use only the returned bitmap.
        /// </summary>
        static Bitmap RotateImage(Bitmap image, int degree)
        {
            Matrix matrix = new Matrix();
            matrix.PreRotate(degree);
            var rotatedImage = Bitmap.CreateBitmap(image, 0, 0, image.Width, image.Height, matrix, true);
            image.Recycle();
            return rotatedImage;
        }

        /// <summary>
        /// Only files that exist at uri.Path are checked. Other orientation values, including
        /// mirrored ones, and missing EXIF data leave the image untouched.
        /// </summary>
        public static Bitmap RotateImageIfNeeded(Bitmap image, Android.Net.Uri uri)
        {
            var lFile = new Java.IO.File(uri.Path);

            if (lFile.Exists())
            {
                ExifInterface exif = new ExifInterface(uri.Path);
                var orientation = exif.GetAttributeInt(ExifInterface.TagOrientation, (int)Orientation.Normal);

                var rotate = 0;
                switch (orientation)
                {
                    case (int)Orientation.Rotate90:
                        rotate = 90;
                        break;
                    case (int)Orientation.Rotate180:
                        rotate = 180;
                        break;
                    case (int)Orientation.Rotate270:
                        rotate = 270;
                        break;
                }

                if (rotate > 0)
                {
                    image = RotateImage(image, rotate);
                }
            }

            return image;
        }
    }
}
