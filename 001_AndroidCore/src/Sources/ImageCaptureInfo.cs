/*
 * Static fields, shared across the app, that hold a captured image's file, directory and bitmap.
 */
using Android.Graphics;
using Java.IO;

namespace Android.Core.Sources
{
    public static class ImageCaptureInfo
    {
        public static File _file;
        public static File _dir;
        public static Bitmap bitmap;
    }
}
