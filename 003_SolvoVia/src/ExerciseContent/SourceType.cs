using System.Linq;
using SolvoVia.Common;
using SolvoVia.Configuration;

namespace SolvoVia.ExerciseContent
{
    /// <summary>
    /// Origin of the exercise.
    /// This also determines how we load those exercises.
    /// </summary>
    public class SourceType : StringHungarianBase<SourceType>
    {
        private SourceType(string value_)
            : base(value_)
        {
        }

        public SourceType(PublisherBranding branding)
                : base(branding.value)
        {
        }

        public static readonly SourceType essential = new SourceType("Essential");
        public static readonly SourceType oald = new SourceType("OALD");
        public static readonly SourceType business = new SourceType("Business");
        public static readonly SourceType automated = new SourceType("Automated");
        public static readonly SourceType authored = new SourceType("Authored");

        /// <summary>
        /// All exercise sources.
        /// </summary>
        public static SourceType[] allSourceTypes
        {
            get
            {
                // Branding sources come first and the built-in ones are appended, then duplicates
                // are dropped through a hash set, so a branding that lists a built-in source
                // yields it once. Order after the set is not guaranteed.
                return PublisherBranding.allBrandings.SelectMany(
                    (b) => b.config.server.exerciseSources).Concat(
                       new[] { essential, oald, business, automated, authored }).ToHashSet().ToArray();
            }
        }

        /// <summary>
        /// All sources that need to be filled out in the exercise spreadsheet.
        /// See OngoingSpreadsheetScript for preloading of the latest spreadsheet.
        /// </summary>
        public static SourceType[] allCdbExerciseSpreadsheets
        {
            get
            {
                // One source per branding except the one whose value is "TelegramBot", plus the
                // authored source. Unlike allSourceTypes this is not deduplicated.
                return PublisherBranding.allBrandings.Where((n) => !string.Equals(n.value, "TelegramBot")).Select((b) => new SourceType(b)).Concat(new[] { authored }).ToArray();
            }
        }
        
        /// <summary>
        /// Looks the branding up by this source's string value, so only sources created from a
        /// branding are expected to resolve to one.
        /// </summary>
        public PublisherBranding branding => PublisherBranding.Get(value);

        
    }
}
