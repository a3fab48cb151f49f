// Stand-in for the Xamarin.Android support libraries: Android.Support.V4.Content (ContextCompat, Loader, AsyncTaskLoader).
namespace Android.Support.V4.Content
{
    using System;
    using System.Threading.Tasks;
    using Android.Content;
    using Android.Graphics.Drawables;
    using Android.OS;

    public class ContextCompat : Java.Lang.Object
    {
        protected ContextCompat() { }

        /// <summary>
        /// Always passes the theme; the library ignores it below API 23.
        /// </summary>
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id, context.Theme).ToArgb();
        public static Drawable GetDrawable(Context context, int id) => context.GetDrawable(id);
    }

    public class Loader : Java.Lang.Object
    {
        public Loader(Context context) { Context = context.ApplicationContext ?? context; }

        public Context Context { get; }
        public int Id { get; internal set; }
        public bool IsStarted { get; private set; }
        public bool IsAbandoned { get; private set; }
        public bool IsReset { get; private set; } = true;
        internal Action<Loader, Java.Lang.Object> LoadComplete { get; set; }

        public void StartLoading()
        {
            IsStarted = true;
            IsReset = false;
            IsAbandoned = false;
            OnStartLoading();
        }

        public void StopLoading()
        {
            IsStarted = false;
            OnStopLoading();
        }

        public void Abandon()
        {
            IsAbandoned = true;
            OnAbandon();
        }

        public void Reset()
        {
            OnReset();
            IsReset = true;
            IsStarted = false;
            IsAbandoned = false;
        }

        public void ForceLoad() => OnForceLoad();

        public virtual void DeliverResult(Java.Lang.Object data) => LoadComplete?.Invoke(this, data);

        protected virtual void OnStartLoading() { }
        protected virtual void OnStopLoading() { }
        protected virtual void OnAbandon() { }
        protected virtual void OnReset() { }
        protected virtual void OnForceLoad() { }
    }

    // AsyncTaskLoader: ForceLoad runs LoadInBackground on a worker task and delivers its result on the main looper, as
    // Android does.
    public abstract class AsyncTaskLoader : Loader
    {
        protected AsyncTaskLoader(Context context) : base(context) { }

        public abstract Java.Lang.Object LoadInBackground();

        public virtual void OnCanceled(Java.Lang.Object data) { }

        /// <summary>
        /// Each call starts another background load, and every result is delivered; the library
        /// first cancels a load still pending, so only the newest result arrives.
        /// </summary>
        protected override void OnForceLoad()
        {
            base.OnForceLoad();
            Task.Run(() =>
            {
                var result = LoadInBackground();
                new Handler(Looper.MainLooper).Post(() =>
                {
                    if (IsAbandoned || IsReset)
                        OnCanceled(result);
                    else
                        DeliverResult(result);
                });
            });
        }
    }
}
