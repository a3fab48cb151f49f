/*
 * Maps a Banner kind to the matching unlock-banner entry in the freemium section of the current
 * user's publisher branding configuration.
 */
using static SolvoVia.Configuration.PublisherBrandingConfiguration.Freemium;
using MobileBackend.UserData;

namespace Mobile.Banners
{
    public static class UnlockBannersMobileExtensions
    {
        public static UnlockBanner GetUnlockBanner(this Banner banner)
        {
            var banners = UserProfile.publisherBranding.config.freemium.unlockBanners;
            // When the branding defines no unlock banners, every kind resolves to null, just as
            // Banner.None and any unmapped value do below.
            if (banners == null)
            {
                return null;
            }
            // Each case reads one field of the same settings object, so adding a Banner value
            // needs both a new case here and a matching field in the freemium configuration.
            switch (banner)
            {
                case Banner.LightVersionDictionary:
                    return banners.lightVersionDictionary;
                case Banner.LockedCourseBook:
                    return banners.lockedCourseBook;
                case Banner.LockedDictionary:
                    return banners.lockedDictionary;
                case Banner.LockedLanguageSelection:
                    return banners.lockedLanguageSelection;
                case Banner.LockedTranslation:
                    return banners.lockedTranslation;
                case Banner.WordsLimitExceeded:
                    return banners.wordsLimitExceeded;
                case Banner.None:
                default:
                    return null;
            }
        }
    }
}
