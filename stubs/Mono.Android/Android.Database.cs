// Stand-in for Xamarin.Android (Mono.Android): Android.Database.
using System;

namespace Android.Database
{
    public abstract class ContentObserver : Java.Lang.Object
    {
        protected ContentObserver(Android.OS.Handler handler) { }
        public virtual void OnChange(bool selfChange) { }
    }

    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged() { }
        public virtual void OnInvalidated() { }
    }
}
