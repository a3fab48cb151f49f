/*
 * Animates a ProgressBar between two values by overriding Animation.ApplyTransformation, which the
 * Android animation framework calls on each frame with the interpolated time fraction; the outer
 * class only holds the nested animation type.
 */
using Android.Views.Animations;
using Android.Widget;
using System;
using Exception = System.Exception;
using Math = System.Math;
using Average = System.Double;


namespace Android.Core.Sources.Utils
{
    using Android.App;
    using Android.Views;
    using Android.Widget;

    class AnimationsUtils
    {
        public AnimationsUtils()
        {
        }

        public class ProgressBarAnimation : Android.Views.Animations.Animation
        {
            readonly float from;
            readonly ProgressBar progressBar;
            readonly float to;

            public ProgressBarAnimation(ProgressBar progressBar, float from, float to)
            {
                this.progressBar = progressBar;
                this.from = from;
                this.to = to;
            }

            protected override void ApplyTransformation(float interpolatedTime, Transformation t)
            {
                base.ApplyTransformation(interpolatedTime, t);

                // Linear blend from the start value to the end value, e.g. from 0 to 100 at
                // interpolatedTime 0.25 gives 25.
                var value = from + (to - from) * interpolatedTime;
                // The cast truncates, so 24.9 shows as 24.
                progressBar.Progress = (int) value;
            }
        }
    }
}
