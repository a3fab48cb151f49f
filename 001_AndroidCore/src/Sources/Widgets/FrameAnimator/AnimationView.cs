/*
 * Plays a frame-by-frame image animation on a transparent SurfaceView placed above the window. The
 * view registers itself as its surface holder's callback: when the surface is created it starts a
 * fresh DrawingThread with the current frame list and looping flag, and when the surface is
 * destroyed it stops that thread and waits for it to end. By default the frames are the built-in
 * arrow sequence, opened lazily from app assets, each described by a FrameModel holding a stream
 * factory and a duration in milliseconds. setImages and IsIterative take effect only at the next
 * surface creation, since they are handed to the thread at that point.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Util;
using Android.Util;
using Android.Views;
using Java.Lang;
using Java.Util.Concurrent;
using Android.Core.Sources.Utils;
using System.Collections.Generic;
using System.Linq;


namespace Android.Core.Sources.Widgets.FrameAnimator
{
    public class AnimationView : SurfaceView, ISurfaceHolderCallback
    {
        /// <summary>
        /// Holds the default frame sequence used by every new view until setImages replaces it.
        /// </summary>
        private static class ArrowsRes
        {
            /// <summary>
            /// 40 ms per frame, i.e. 25 frames per second.
            /// </summary>
            const int ONE_FRAME_DURATION = 40;

            /// <summary>
            /// 48 frames: the first is held for 560 ms and the 47 frames numbered 14 to 60 for 40
            /// ms each, so one pass lasts 560 + 47 × 40 = 2440 ms. Each lambda opens its asset only
            /// when called, so no stream is opened here.
            /// </summary>
            public static readonly FrameModel[] Arrows = new FrameModel[]
            {
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00000.png"), 560),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00014.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00015.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00016.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00017.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00018.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00019.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00020.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00021.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00022.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00023.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00024.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00025.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00026.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00027.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00028.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00029.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00030.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00031.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00032.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00033.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00034.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00035.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00036.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00037.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00038.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00039.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00040.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00041.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00042.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00043.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00044.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00045.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00046.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00047.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00048.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00049.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00050.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00051.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00052.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00053.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00054.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00055.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00056.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00057.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00058.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00059.png"), ONE_FRAME_DURATION),
                new FrameModel(ctx => ctx.Assets.Open("arrow-animation/arrow_00060.png"), ONE_FRAME_DURATION),
            };
        }

        /// <summary>
        /// Null until SurfaceCreated; a new thread is made for each surface.
        /// </summary>
        DrawingThread drawingThread;
        /// <summary>
        /// A per-view list copied from the shared array; the same list instance is handed to the
        /// drawing thread.
        /// </summary>
        List<FrameModel> images;
        /// <summary>
        /// True makes the thread loop forever; false, the default, stops it after the last frame
        /// has been drawn once.
        /// </summary>
        public bool IsIterative;

        public AnimationView(Context context) : this(context, null)
        {
        }

        public AnimationView(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        public AnimationView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            // With the transparent pixel format, cleared areas of the surface show the content
            // beneath the view.
            SetZOrderOnTop(true);
            Holder.AddCallback(this);
            Holder.SetFormat(Format.Transparent);

            images = ArrowsRes.Arrows.ToList();
        }

        /// <summary>
        /// Size changes are ignored; the thread's target rectangle is fixed when it starts.
        /// </summary>
        public void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Format format, int width, int height)
        {
        }

        public void SurfaceCreated(ISurfaceHolder holder)
        {
            // A new thread every time, because a Java thread can only be started once.
            drawingThread = new DrawingThread(Holder, this);
            drawingThread.IsIterative = IsIterative;
            drawingThread.setImages(images);
            // Must be set before Start, otherwise the loop skips drawing until it is set.
            drawingThread.setRunning(true);
            drawingThread.Start();
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            // Stops the loop under the thread's lock, then Join blocks until the thread has
            // finished drawing, so nothing draws on the surface once this method returns; an
            // interrupt while waiting is ignored.
            drawingThread.stopDraw();
            try
            {
                drawingThread.Join();
            }
            catch (InterruptedException)
            {
            }
        }

        /// <summary>
        /// Replaces the frame list for the next SurfaceCreated; a thread already running keeps its
        /// old list.
        /// </summary>
        public void setImages(List<FrameModel> images)
        {
            this.images = images;
        }
    }
}
