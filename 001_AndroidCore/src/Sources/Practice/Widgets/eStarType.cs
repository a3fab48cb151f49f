/*
 * Six internal star states, covering empty, half, filled and used variants.
 */
namespace Android.Core.Sources.Practice.Widgets
{
    internal enum eStarType
    {
        EMPTY,
        EMPTY_HALF,
        FILLED,
        FILLED_HALF,
        FILLED_HALF_UNUSED,
        USED,
    }
}
