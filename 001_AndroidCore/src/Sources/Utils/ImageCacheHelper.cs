using Android.Graphics;
using Android.Support.V4.Util;
using Java.Lang;

namespace Android.Core.Sources.Utils
{
    public class ImageCacheHelper
    {
        /// <summary>
        /// The lazy singleton has no locking; it is meant to be reached from the UI thread.
        /// </summary>
        static ImageCacheHelper _instance;
        private readonly LruCache MemoryCache;

        ImageCacheHelper()
        {
            //Get max available VM memory, exceeding this amount will throw an
            //OutOfMemory exception.
            //Use eighth of the available memory for this memory cache.
            int cacheSize = (int)(Java.Lang.Runtime.GetRuntime().MaxMemory() / 8);

            MemoryCache = new MemoryLimitedLruCache(cacheSize);
        }

        public static ImageCacheHelper GetInstance()
        {
            return _instance ?? (_instance = new ImageCacheHelper());
        }

        public void AddBitmapToMemoryCache(string key, Bitmap bitmap)
        {
            if ((key != null) && (bitmap != null))
            {
                // An existing entry is never replaced, so the first bitmap stored under a key
                // stays until it is evicted.
                if (GetBitmapFromMemCache(key) == null)
                {
                    MemoryCache.Put(key, bitmap);
                }
            }
        }

        public Bitmap GetBitmapFromMemCache(string key)
        {
            return MemoryCache.Get(key) as Bitmap;
        }
    }

    public class MemoryLimitedLruCache : LruCache
    {
        public MemoryLimitedLruCache(int size)
            : base(size)
        {
        }

        /// <summary>
        /// Entries are weighed by bitmap byte count, so the limit is in bytes: on a 256 MB heap
        /// that is 32 MB.
        /// </summary>
        protected override int SizeOf(Object key, Object value)
        {
            return ((Bitmap)value).ByteCount;
        }

        protected override void EntryRemoved(bool evicted, Object key, Object oldValue, Object newValue)
        {
            base.EntryRemoved(evicted, key, oldValue, newValue);

            // A bitmap that is replaced or removed is recycled. An evicted one may still be drawn by
            // a view, so it is left to the garbage collector.
            Bitmap b = oldValue as Bitmap;
            if (!evicted && b != null && !b.IsRecycled)
            {
                b.Recycle();
                b.Dispose();
                b = null;
            }
            Utils.CheckForMemmoryPressure(0.75f);
        }
    }
}
