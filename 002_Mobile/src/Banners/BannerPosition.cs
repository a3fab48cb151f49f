/*
 * Enumerates the six banner positions, each named as a screen followed by a spot on that screen.
 */
namespace Mobile.Banners
{
    public enum BannerPosition
    {
        LanguagesScreen,
        SenseScreen_Translation,
        SenseScreen_Bottom,
        SensesScreen_LockedDictionary,
        SensesScreen_Bottom,
        UnitsScreen_Bottom
    }
}
