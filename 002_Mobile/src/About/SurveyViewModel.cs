/*
 * Builds survey and support links that carry the current user's id and experience points as a
 * query string. When the profile has a company, the company's own URL is used; otherwise, or if
 * reading the company URL fails, the app's preset URL is used. The profile is re-read from
 * UserProfile.Retrieve on every call.
 */
using System;
using SolvoVia.Common;
using SolvoVia.UserData;
using MobileBackend.UserData;

namespace Mobile.About
{
    public class SurveyViewModel
    {
        bool IsCompany
        {
            get
            {
                return UserProfile.Retrieve().company != null;
            }
        }

        public string GetSurveyURLString()
        {
            return GetCompanyURL(company => company.GetSurveyUrl(), Mobile.Tools.Preferences.Factory.CreateSurveyURLString() + UserIdAndXp());
        }

        public string GetSupportURLString()
        {
            return GetCompanyURL(company => company.GetSupportUrl(), Mobile.Tools.Preferences.Factory.CreateSupportURL() + UserIdAndXp());
        }

        /// <summary>
        /// The fallback URL is built by the caller before this runs, so the user id and XP are read
        /// even when the company URL wins.
        /// </summary>
        string GetCompanyURL(Func<Company, string> getCompanyUrl, string defaultResult)
        {
            if (!IsCompany)
            {
                return defaultResult;
            }

            try
            {
                var companyResult = getCompanyUrl?.Invoke(UserProfile.Retrieve().company);
                // A null company URL counts the same as no company, and the query suffix is
                // appended only to a non-null company URL.
                return companyResult == null ? defaultResult : companyResult + UserIdAndXp();
            }
            catch
            {
                return defaultResult;
            } 
        }

        string UserIdAndXp()
        {
            return "?userid=" + UserProfile.Retrieve().registrationData.userId.value + "&xp=" + UserProfile.Retrieve().experiencePoints;
        }
    }
}
