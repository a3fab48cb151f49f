/*
 * Adapts backend daily statistics into chart points, wraps a purchase outcome, and maps languages
 * to ISO codes. DailyChartObjectAdapter carries one day's experience points and date, plus a
 * display title that chart code fills in later. Its DeepCopy lets callers change titles without
 * touching the originals. PurchaseResult pairs a success flag with an error message, and
 * LanguageEnumExtension returns the two-letter codes for a Language.
 */
using System;
using System.Collections.Generic;

using SolvoVia.Common;
using static SolvoVia.Dictionaries;
using SolvoVia.UserData;
using SolvoVia.UserData.Gamification;
using MobileBackend.UserData;

namespace Mobile.Model
{
    /// <summary>
    /// Title starts empty, and points and date can only be set inside the class, so a default
    /// instance means zero points at DateTime.MinValue.
    /// </summary>
    public class DailyChartObjectAdapter : Tools.IDeepCopy<DailyChartObjectAdapter>
    {
        public string Title { get; set; } = "";
        public long points { get; protected set; }
        public DateTime date { get; protected set; } = DateTime.MinValue;

        public DailyChartObjectAdapter()
        {
            points = 0;
            date = DateTime.MinValue;
        }

        public DailyChartObjectAdapter(DailyStatistics dailyStatistics)
        {
            this.points = dailyStatistics.experiencePoints.value;
            this.date = dailyStatistics.date;
        }

        public static DailyChartObjectAdapter FromDailyStatistic(DailyStatistics dailyStatistics)
        {
            return new DailyChartObjectAdapter(dailyStatistics);
        }

        /// <summary>
        /// Builds exactly the same adapter as FromDailyStatistic, also taking points from
        /// experiencePoints.
        /// </summary>
        public static DailyChartObjectAdapter FromDailynowledgePointsStatistic(DailyStatistics dailyStatistics)
        {
            return new DailyChartObjectAdapter(dailyStatistics);
        }

        /// <summary>
        /// MemberwiseClone already copies every field, and all fields are value types or strings,
        /// so the copy shares nothing mutable with its source.
        /// </summary>
        public DailyChartObjectAdapter DeepCopy()
        {
            var unModifiedData = (DailyChartObjectAdapter)this.MemberwiseClone();
            unModifiedData.points = points;
            unModifiedData.date = date;
            unModifiedData.Title = this.Title;
            return unModifiedData;
        }
    }
    public class PurchaseResult
    {
        public readonly bool Success;
        public readonly string ErrorMessage;

        private PurchaseResult(bool suc, string errorMes)
        {
            Success = suc;
            ErrorMessage = errorMes;
        }

        /// <summary>
        /// The constructor is private, so this is the only way to build a result, and both fields
        /// are readonly afterwards.
        /// </summary>
        public static PurchaseResult Create(bool suc, string errorMes)
        {
            return new PurchaseResult(suc, errorMes);
        }
    }

    public static class LanguageEnumExtension
    {
        public static string[] IsoCodes(this Language value)
        {
            // The table is rebuilt on every call, and some codes repeat: Brazilian and Portuguese
            // both give "pt", and both Chinese variants give "zh".
            var isoLookup = new Dictionary<Language, string[]>()
            {
                { Language.ARABIC, new string[] { "ar" } },
                { Language.BRAZILIAN, new string[] { "pt" } },
                { Language.POLISH, new string[] { "pl" } },
                { Language.SPANISH, new string[] { "es" } },
                { Language.TURKISH, new string[] { "tr" } },
                { Language.THAI, new string[] { "th" } },
                { Language.FRENCH, new string[] { "fr" } },
                { Language.GERMAN, new string[] { "de" } },
                { Language.ITALIAN, new string[] { "it" } },
                { Language.RUSSIAN, new string[] { "ru", "uk", "be", "ka", "ab" } },
                { Language.CATALAN, new string[] { "ca" } },
                { Language.ORTHODOX_CHINESE, new string[] { "zh" } },
                { Language.SIMPLIFIED_CHINESE, new string[] { "zh" } },
                { Language.CZECH, new string[] { "cs" } },
                { Language.HUNGARIAN, new string[] { "hu" } },
                { Language.LATIN, new string[] { "la" } },
                { Language.PORTUGUESE, new string[] { "pt" } },
                { Language.LATIN_AMERICAN_SPANISH, new string[] { "es" } },
                { Language.KOREAN,  new [] {"ko"} }
            };

            // A Language that is not in the table gets an empty array rather than an exception.
            if (isoLookup.ContainsKey(value))
            {
                return isoLookup[value];
            }
            return new string [] { };
        }
    }
}
