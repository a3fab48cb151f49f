/*
 * Describes one animation frame: a delegate that opens a new image stream for a context on each
 * call, and how many milliseconds the frame stays on screen.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Util;
using Android.Util;
using Android.Core.Sources.Utils;
using Stream = System.IO.Stream;

namespace Android.Core.Sources.Widgets.FrameAnimator
{
    public class FrameModel
    {
        public delegate Stream ImageStreamProvider(Context ctx);

        public FrameModel(ImageStreamProvider provider, int duration)
        {
            Provider = provider;
            Duration = duration;
        }

        public ImageStreamProvider Provider { get; private set; }
        public int Duration { get; private set; }
    }
}
