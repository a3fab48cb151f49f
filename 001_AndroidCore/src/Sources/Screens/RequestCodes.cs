namespace Android.Core.Sources.Screens
{
    /// <summary>
    /// Request codes a list screen passes to SetTargetFragment when it opens a detail screen,
    /// telling which kind of item the detail screen was opened for.
    /// </summary>
    public enum RequestCodes
    {
        SearchItem = 1,
        ConcreteItem = 2
    }
}
