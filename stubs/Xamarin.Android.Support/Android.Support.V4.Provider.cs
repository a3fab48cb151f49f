// Stand-in for the Xamarin.Android support libraries: Android.Support.V4.Provider. 001 only names the namespace;
// DocumentFile (reduced to its name) keeps the namespace present.
namespace Android.Support.V4.Provider
{
    public abstract class DocumentFile : Java.Lang.Object
    {
        public abstract string Name { get; }
    }
}
