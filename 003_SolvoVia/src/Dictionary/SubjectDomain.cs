/*
 * Lists the subject domains a dictionary entry can belong to, numbered 0 to 20.
 */
namespace SolvoVia.Dictionary
{
    public enum SubjectDomain
    {
        AGRICULTURE_FORESTRY_AND_FISHERIES = 0,
        AGRI_FOODSTUFFS = 1,
        BUSINESS_AND_COMPETITION = 2,
        ECONOMICS = 3,
        EDUCATION_AND_COMMUNICATIONS = 4,
        EMPLOYMENT_AND_WORKING_CONDITIONS = 5,
        ENERGY = 6,
        ENVIRONMENT = 7,
        EUROPEAN_UNION = 8,
        FINANCE = 9,
        GEOGRAPHY = 10,
        INDUSTRY = 11,
        INTERNATIONAL_ORGANISATIONS = 12,
        INTERNATIONAL_RELATIONS = 13,
        LAW = 14,
        POLITICS = 15,
        PRODUCTION_TECHNOLOGY_AND_RESEARCH = 16,
        SCIENCE = 17,
        SOCIAL_QUESTIONS = 18,
        TRADE = 19,
        TRANSPORT = 20
    }
}
