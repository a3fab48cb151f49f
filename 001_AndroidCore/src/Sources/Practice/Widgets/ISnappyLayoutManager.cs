/*
 * Contract that reports the first visible item, depending on scroll direction.
 */
namespace Android.Core.Sources.Practice.Widgets
{
    public interface ISnappyLayoutManager
    {
        int FirstVisibleItem(bool forwardDirection);
    }
}
