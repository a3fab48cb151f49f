/*
 * Four distinct integer values, 1 to 4, one for each named item view type.
 */
namespace Android.Core.Sources.Screens.Home.RecyclerViewUtils
{
    public class ViewTypes
    {
        public static int NORMAL = 1;
        public static int HEADER = 2;
        public static int FIRST_VIEW = 3;
        public static int SUB_HEADER = 4;
    }
}
