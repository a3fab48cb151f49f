namespace Mobile.Banners
{
    /// <summary>
    /// Kinds of upsell or locked-content banners; None means no banner is shown.
    /// </summary>
    public enum Banner
    {
        None,
        LockedLanguageSelection,
        LockedTranslation,
        WordsLimitExceeded,
        LightVersionDictionary,
        LockedDictionary,
        LockedCourseBook,
        /// <summary>
        /// Premium promotion; no position produces it yet and the branding has no unlock banner for it.
        /// </summary>
        PremiumPromo
    }
}
