/*
 * Models a dictionary subject-domain topic that a user can choose to prioritise related senses.
 * Instances come only from Create, because the constructor is protected. Create maps each known
 * SubjectDomain to a translated display name. Two topics are equal, and hash alike, when their
 * SubjectDomain matches, whatever their name or description.
 */
using System;
using SolvoVia.Dictionary;
using SolvoVia.Common;

namespace Mobile.Core.Model
{
    public class DictionaryTopic
    {
        /// <summary>
        /// Every topic gets this same default text, and unlike Name it is not passed through
        /// Localization.Translate.
        /// </summary>
        public string Description { get; protected set; } = "Choose topic to prioritise related senses for a given word.";

        protected DictionaryTopic()
        {
        }

        public string Name { get; protected set; }

        public SubjectDomain Type { get; protected set; }

        /// <summary>
        /// Only Type is compared, so two topics created for the same domain are equal even if their
        /// Name or Description differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            DictionaryTopic topic = obj as DictionaryTopic;

            if (topic != null)
            {
                return topic.Type == this.Type;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return this.Type.GetHashCode();
        }

        /// <summary>
        /// Name is translated once, here, so a topic keeps whatever Localization.Translate returned
        /// when it was created. Example: SubjectDomain.ENERGY yields a topic whose Name is the
        /// translation of "Energy" and whose Type is ENERGY.
        /// </summary>
        public static DictionaryTopic Create(SubjectDomain type)
        {
            switch (type)
            {
                case SubjectDomain.AGRICULTURE_FORESTRY_AND_FISHERIES:
                    return new DictionaryTopic {Name = Localization.Translate("Agriculture, Forestry and Fisheries"), Type = type};
                case SubjectDomain.AGRI_FOODSTUFFS:
                    return new DictionaryTopic {Name = Localization.Translate("Agri-Foodstuffs"), Type = type};
                case SubjectDomain.BUSINESS_AND_COMPETITION:
                    return new DictionaryTopic {Name = Localization.Translate("Business and Competition"), Type = type};
                case SubjectDomain.ECONOMICS:
                    return new DictionaryTopic {Name = Localization.Translate("Economics"), Type = type};
                case SubjectDomain.EDUCATION_AND_COMMUNICATIONS:
                    return new DictionaryTopic {Name = Localization.Translate("Education and Communications"), Type = type};
                case SubjectDomain.EMPLOYMENT_AND_WORKING_CONDITIONS:
                    return new DictionaryTopic{Name = Localization.Translate("Employment and Working Conditions"), Type = type};
                case SubjectDomain.ENERGY:
                    return new DictionaryTopic {Name = Localization.Translate("Energy"), Type = type};
                case SubjectDomain.ENVIRONMENT:
                    return new DictionaryTopic {Name = Localization.Translate("Environment"), Type = type};
                case SubjectDomain.EUROPEAN_UNION:
                    return new DictionaryTopic {Name = Localization.Translate("European Union"), Type = type};
                case SubjectDomain.FINANCE:
                    return new DictionaryTopic {Name = Localization.Translate("Finance"), Type = type};
                case SubjectDomain.GEOGRAPHY:
                    return new DictionaryTopic {Name = Localization.Translate("Geography"), Type = type};
                case SubjectDomain.INDUSTRY:
                    return new DictionaryTopic {Name = Localization.Translate("Industry"), Type = type};
                case SubjectDomain.INTERNATIONAL_ORGANISATIONS:
                    return new DictionaryTopic {Name = Localization.Translate("International Organisations"), Type = type};
                case SubjectDomain.INTERNATIONAL_RELATIONS:
                    return new DictionaryTopic {Name = Localization.Translate("International Relations"), Type = type};
                case SubjectDomain.LAW:
                    return new DictionaryTopic {Name = Localization.Translate("Law"), Type = type};
                case SubjectDomain.POLITICS:
                    return new DictionaryTopic {Name = Localization.Translate("Politics"), Type = type};
                case SubjectDomain.PRODUCTION_TECHNOLOGY_AND_RESEARCH:
                    return new DictionaryTopic {Name = Localization.Translate("Production, Technology and Research"), Type = type};
                case SubjectDomain.SCIENCE:
                    return new DictionaryTopic {Name = Localization.Translate("Science"), Type = type};
                case SubjectDomain.SOCIAL_QUESTIONS:
                    return new DictionaryTopic {Name = Localization.Translate("Social Questions"), Type = type};
                case SubjectDomain.TRADE:
                    return new DictionaryTopic {Name = Localization.Translate("Trade"), Type = type};
                case SubjectDomain.TRANSPORT:
                    return new DictionaryTopic {Name = Localization.Translate("Transport"), Type = type};
            }
            // A SubjectDomain value not listed above still gets a topic rather than an error. Its
            // Name is the untranslated text "UNKNOWN_TOPIC " followed by the enum member's name,
            // and Type keeps the value, so equality and hashing still work.
            return new DictionaryTopic {Name = "UNKNOWN_TOPIC " + type, Type = type};
        }
    }
}
