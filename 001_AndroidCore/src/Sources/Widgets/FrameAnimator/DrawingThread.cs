/*
 * A background Java thread that cycles through a list of FrameModel frames, drawing each bitmap
 * stretched over the whole SurfaceView onto the holder's canvas and then sleeping for the rest of
 * that frame's duration. Decoded bitmaps are kept in an LRU cache keyed by frame index and limited
 * to a quarter of the maximum heap, so looping reuses the frames that fit. The owner must call
 * setImages and setRunning(true) before Start; stopDraw ends the loop, and a non-iterative thread
 * calls it itself after the last frame.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Util;
using Android.Util;
using Android.Views;
using Java.Lang;
using Java.Util.Concurrent;
using Android.Core.Sources.Utils;
using Stream = System.IO.Stream;

namespace Android.Core.Sources.Widgets.FrameAnimator
{
    public class DrawingThread : Thread
    {
        ISurfaceHolder sh;
        SurfaceView sv;
        /// <summary>
        /// Guards the run and stopped flags, the cache and the drawing of one frame, so stopDraw
        /// cannot evict bitmaps or stop partway through a frame.
        /// </summary>
        readonly object syncLock = new object();
        bool run;
        bool stopped;
        public bool IsIterative;
        Rect destRect;
        LruCache cache;
        List<FrameModel> frameModel;

        public DrawingThread(ISurfaceHolder sh, SurfaceView sv)
        {
            this.sh = sh;
            this.sv = sv;
            // Limit is a quarter of the runtime's maximum heap, e.g. 64 MB for a 256 MB heap.
            cache = new MemoryLimitedLruCache((int) (Java.Lang.Runtime.GetRuntime().MaxMemory() / 4));
        }

        public void setRunning(bool run)
        {
            this.run = run;
        }

        public override void Start()
        {
            base.Start();
            // Taken from the view size when the thread starts; later size changes are not picked
            // up.
            destRect = new Rect(0, 0, sv.Width, sv.Height);
        }

        public void stopDraw()
        {
            lock (syncLock)
            {
                run = false;
                stopped = true;
                cache.EvictAll();
            }
        }

        public override void Run()
        {
            int i = 0;
            while (!stopped)
            {
                long start;
                FrameModel frame;
                lock (syncLock)
                {
                    // While run is false the loop keeps spinning without drawing until stopped is
                    // set.
                    if (!run)
                        continue;

                    start = SystemClock.UptimeMillis();
                    // Wraps the index back to the start, e.g. with 48 frames index 48 becomes 0.
                    i = i % frameModel.Count;
                    frame = frameModel[i];
                    Canvas canvas = sh.LockCanvas();
                    // A null canvas means the surface is no longer available, so the loop exits.
                    if (canvas == null)
                        break;
                    draw(canvas, getBmp(i));
                    sh.UnlockCanvasAndPost(canvas);
                }

                // Sleeps only for the time left in the frame, e.g. started at 1000, duration 40,
                // now 1015 gives a 25 ms sleep; a frame that took longer to draw gets no sleep.
                if (SystemClock.UptimeMillis() < start + frame.Duration)
                {
                    try
                    {
                        Sleep(Java.Lang.Math.Max(start + frame.Duration - SystemClock.UptimeMillis(), 0));
                    }
                    catch (InterruptedException e)
                    {
                        e.PrintStackTrace();
                    }
                }

                // Checked after the sleep, so the last frame stays on screen for its full duration
                // before drawing stops.
                if (!IsIterative && i == frameModel.Count - 1)
                {
                    stopDraw();
                }

                i++;
            }
        }

        public void draw(Canvas canvas, Bitmap bmp)
        {
            // Clears to fully transparent first, so the previous frame does not show through
            // transparent pixels of the new one.
            canvas.DrawColor(Color.Transparent, PorterDuff.Mode.Clear);
            // A null source rectangle draws the whole bitmap scaled into destRect.
            canvas.DrawBitmap(bmp, null, destRect, null);
        }

        public Bitmap getBmp(int i)
        {
            Bitmap bmp = (Bitmap) cache.Get(i);
            if (bmp == null)
            {
                bmp = getBitmapFromAsset(sv.Context, frameModel[i].Provider, sv.Width, sv.Height);
                int byteSize = bmp.ByteCount;
                // Only stored if it fits in the remaining space; otherwise it is returned uncached
                // and decoded again the next time that frame comes up.
                if (cache.Size() + byteSize < cache.MaxSize())
                    cache.Put(i, bmp);
            }

            return bmp;
        }

        public static Bitmap getBitmapFromAsset(Context context, FrameModel.ImageStreamProvider streamProvider,
            int reqWidth, int reqHeight)
        {
            var assetManager = context.Assets;
            // Stays null if opening or decoding a stream throws the caught exception.
            Bitmap bitmap = null;
            try
            {
                // Two separate streams are opened because the bounds-only pass reads from the
                // first one, and the full decode needs a stream starting from the beginning.
                Stream inputStream =  streamProvider(context);
	            Stream pixelStream =  streamProvider(context);
                bitmap = decodeSampledBitmapFromResource(inputStream, pixelStream, reqWidth, reqHeight);
                inputStream.Close();
	            pixelStream.Close();
            }
            catch (Java.IO.IOException)
            {
            }

            return bitmap;
        }

        public static Bitmap decodeSampledBitmapFromResource(Stream inputStream, Stream pixelStream, int reqWidth, int reqHeight)
        {
            var options = new BitmapFactory.Options();
            // The bounds-only pass fills in the image width and height without allocating pixels.
            options.InJustDecodeBounds = true;
            BitmapFactory.DecodeStream(inputStream, null, options);
            // InSampleSize subsamples during decoding, e.g. 2 decodes at half width and half
            // height, which saves memory for frames larger than the view.
            options.InSampleSize = ImageLoader.CalculateInSampleSize(options, reqWidth, reqHeight);
            options.InJustDecodeBounds = false;
            return BitmapFactory.DecodeStream(pixelStream, null, options);
        }

        /// <summary>
        /// Keeps a reference to the caller's list rather than a copy.
        /// </summary>
        public void setImages(List<FrameModel> images)
        {
            frameModel = images;
        }
    }
}
