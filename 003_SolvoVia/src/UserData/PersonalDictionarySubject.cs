/*
 * Defines the built-in personal dictionary subject as static content: no branding, no CEFR levels,
 * all dialects, and a single unit that starts with no learning items.
 */
using System.Linq;
using SolvoVia.Configuration;
using SolvoVia.Content;
using SolvoVia.Dictionary;

namespace SolvoVia.UserData
{
    public static class PersonalDictionarySubject
    {
        public static readonly SubjectId id = new SubjectId("personal_dictionary");
        public static readonly string title = "Personal dictionary";
        public static readonly string imageId = "personal_dictionary";
        public static readonly string unitTitle = "Unit";

        public static readonly SubjectContent subjectContent = new SubjectContent(
            PublisherBranding.None,
            id,
            title,
            "",
            imageId,
            "",
            new [] { new UnitContent(id, unitTitle, new LearningItemId[0], 0)
            }.ToList(),
            CulturalRegions.None,
            false,
            new CefrLevel[0],
            EnglishDialect.AllDialects,
            1);

        /// <summary>
        /// Static fields initialize in textual order, so this line must stay below subjectContent,
        /// or units would be read while subjectContent is still null.
        /// </summary>
        public static readonly UnitId unitId = subjectContent.units.First().id;
    }
}
