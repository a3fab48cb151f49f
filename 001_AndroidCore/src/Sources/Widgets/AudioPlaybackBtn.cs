/*
 * Provides an image button that plays a sound through the MediaPlayer of an attached SoundHelper.
 * While the sound plays, the button draws a stop icon and a progress ring over the image.
 * playSound resets and prepares the player, starts playback and schedules refreshProgress every 50
 * ms. Each tick stores the position in mProgress and redraws, until playback stops; then it resets
 * the state, releases the player and raises OnEndPlayback. SetSoundHelper must be called before
 * playing, and ConfigureColors supplies the activity used to raise OnStartPlayback on the UI
 * thread.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Support.V4.Content;
using Android.Util;
using Android.Widget;
using static Mobile.Tools.Localized;
using System;
using Android.Core.Sources.Utils;
using Java.Lang;
using Resource = Android.Core.Resource;
using Uri = Android.Net.Uri;

namespace Android.Core.Sources.Widgets
{
    public class AudioPlaybackBtn : ImageView, ISoundHelper
    {
        /// <summary>
        /// Milliseconds between progress refreshes while a sound is playing.
        /// </summary>
        private static readonly int REFRESH_INTERVAL = 50;

        /// <summary>
        /// Supplies and releases the MediaPlayer; getInstance dereferences it, so it must be set
        /// before playing or drawing progress.
        /// </summary>
        private SoundHelper mSoundHelper;
        public int AnimationColorId
        {
            get; set;
        }

        public bool IsColorsConfigured
        {
            get; set;
        }

        private Paint mPaint;
        private RectF mRectF;
        /// <summary>
        /// Playback position in milliseconds, or -1 when nothing is playing; OnDraw draws the ring
        /// only for values of 0 or more.
        /// </summary>
        private int mProgress = -1;
        private Uri mSoundUri;
        private Drawable mStopDrawable;

        public System.EventHandler OnEndPlayback;
        public System.EventHandler OnStartPlayback;

        /// <summary>
        /// Assigned only by ConfigureColors; used to post OnStartPlayback to the UI thread.
        /// </summary>
        Activity activity;

        public AudioPlaybackBtn(Context context) : base(context)
        {
            init();
        }

        public AudioPlaybackBtn(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            init();
        }

        public AudioPlaybackBtn(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            init();
        }

        public void SetSoundHelper(SoundHelper sh)
        {
            mSoundHelper = sh;
        }
        public bool HasSoundHelper
        {
            get { return mSoundHelper != null; }
        }
        public SoundHelper GetSoundHelper
        {
            get { return mSoundHelper; }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            // The ring fits a square whose side is the smaller dimension, inset by half the stroke
            // so the stroke stays inside. For example, a 100x80 view with a 3 px stroke gives w =
            // 1 and rect (11,1,89,79). The arc bounds then become (16,6,84,74) and the stop icon
            // gets (21,11,79,69).
            var width = MeasuredHeight > MeasuredWidth ? MeasuredWidth : MeasuredHeight;
            var w = (int)(mPaint.StrokeWidth / 2) + 0;
            var rect = new Rect(MeasuredWidth / 2 - width / 2 + w,
                                MeasuredHeight / 2 - width / 2 + w,
                                MeasuredWidth / 2 + width / 2 - w,
                                MeasuredHeight / 2 + width / 2 - w);
            mRectF.Set(rect);
            mRectF.Inset(5, 5);

            var stopRect = new Rect(rect);
            stopRect.Inset(10, 10);
            mStopDrawable.Bounds = stopRect;
        }

        protected override void OnDraw(Canvas canvas)
        {
            if (mProgress >= 0)
            {
                mStopDrawable.Draw(canvas);
                // The color is looked up on every draw from AnimationColorId, so a value set by
                // ConfigureColors after construction takes effect.
                mPaint.Color = Context.Resources.GetColor(AnimationColorId);
                // The sweep angle is the elapsed fraction of a full circle; for example, a
                // position of 2500 ms in a 5000 ms sound draws 180 degrees, starting from the 3
                // o'clock position.
                canvas.DrawArc(mRectF, 0, 360f * mProgress / getInstance().Duration, false, mPaint);
            }
            else {
                base.OnDraw(canvas);
            }
        }

        public Uri getSoundUri()
        {
            return mSoundUri;
        }

        public void setSoundUri(Uri mSoundUri)
        {
            this.mSoundUri = mSoundUri;
        }

        public void playSound()
        {
            playSound(mSoundUri);
        }

        /// <summary>
        /// Reuses the helper's player: Reset clears the previous source, and Prepare runs
        /// synchronously on the calling thread before Start. The first progress tick is then
        /// scheduled.
        /// </summary>
        public void playSound(Uri uri)
        {
            try
            {
                // OnStartPlayback is raised only when a handler is attached, and it is posted to
                // the UI thread of the stored activity.
                if (OnStartPlayback != null)
                        activity.RunOnUiThread(() =>
                        {
                            OnStartPlayback(this, EventArgs.Empty);
                        });

                var player = getInstance();
                player.Reset();
                player.SetDataSource(Context, uri);
                player.Prepare();
                player.Start();
                PostDelayed(refreshProgress, REFRESH_INTERVAL);
            }
            catch (System.Exception)
            {
                // Any failure in setup or playback is shown as a toast, the player is released and
                // the end event is raised; the progress loop is not started.
                Toast.MakeText(Context, Mobile.Tools.Localized.Common.Error.PlaySound, ToastLength.Long).Show();
                HandleError();
            }
        }

        private void init()
        {
            // Width and Height are still zero while the constructor runs; OnMeasure replaces these
            // bounds.
            mRectF = new RectF(0, 0, Width, Height);
            AnimationColorId = Resource.Color.primary_blue;
            IsColorsConfigured = false;
            // The stroke is one density-independent pixel converted to pixels for this screen.
            // Stroke style makes the arc a ring rather than a filled wedge.
            mPaint = new Paint
            {
                AntiAlias = true,
                StrokeWidth = TypedValue.ApplyDimension(ComplexUnitType.Dip, 1, Resources.DisplayMetrics),
                StrokeCap = Paint.Cap.Round,
                Color = Context.Resources.GetColor(AnimationColorId)
            };
            mPaint.SetStyle(Paint.Style.Stroke);
            mStopDrawable = ContextCompat.GetDrawable(Context, Resource.Drawable.audio_selected);

        }

        private void refreshProgress()
        {
            if (getInstance() != null && getInstance().IsPlaying)
            {
                // A position lower than the last one stored is shown as the full duration. For
                // example, with mProgress at 4950 and the player reporting 120 in a 5000 ms sound,
                // the ring shows 5000. On the first tick mProgress is -1, so the real position is
                // always taken.
                mProgress = getInstance().CurrentPosition < mProgress ? getInstance().Duration : getInstance().CurrentPosition;
                PostDelayed(refreshProgress, REFRESH_INTERVAL);
            }
            else
            {
                // Once playback is no longer running, the ring is hidden and the player released
                // before OnEndPlayback fires; the Invalidate below then redraws the plain image.
                mProgress = -1;
                releasePlayer();
                OnEndPlayback?.Invoke(this, EventArgs.Empty);
            }
            Invalidate();
        }

        private void releasePlayer()
        {
            if (mSoundHelper != null)
            {
                mSoundHelper.ReleasePlayer();
            }
        }

        private Android.Media.MediaPlayer getInstance()
        {
            return mSoundHelper.GetPlayerInstance();
        }

        public void ConfigureColors(int animationColorId, System.EventHandler actionEnd, System.EventHandler actionStart, Activity activity)
        {
            IsColorsConfigured = true;
            AnimationColorId = animationColorId;
            OnEndPlayback += actionEnd;
            OnStartPlayback += actionStart;
            this.activity = activity;
        }

        /// <summary>
        /// Also called from playSound's catch block. It releases the player and raises the end
        /// event, but does not change mProgress or redraw.
        /// </summary>
        public void HandleError()
        {
            releasePlayer();
            OnEndPlayback?.Invoke(this, EventArgs.Empty);
        }

        public void SetPaintStrokeWidth(int width)
        {
            mPaint.StrokeWidth = width;
        }

        public void SetStopColorFilter(Color color)
        {
            mStopDrawable.SetColorFilter(color, PorterDuff.Mode.SrcIn);
        }

        /// <summary>
        /// The new drawable gets no bounds and no color filter here; its bounds are set at the next
        /// OnMeasure.
        /// </summary>
        public void SetStopResource(int resource)
        {
            mStopDrawable = ContextCompat.GetDrawable(Context, resource);
        }
    }
}
