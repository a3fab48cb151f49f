/*
 * Reuses the survey web screen but loads the support URL from the view model.
 */
namespace Android.Core.Sources.Screens
{
    public class SupportFrg : SurveyFrg
    {
        public SupportFrg() { }

        protected override string GetUrl()
        {
            return ViewModel.GetSupportURLString();
        }
    }
}
