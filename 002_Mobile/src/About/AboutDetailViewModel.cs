/*
 * Wraps one About table entry for a detail screen, exposing its title, page name and image, and
 * optionally carrying supplied HTML whose absence marks the page as bundled content.
 */
using Mobile.Core.ViewModel.Settings;
using Mobile.Core.ViewModel;

namespace Mobile.About
{
    public class AboutDetailViewModel : ViewModel<SettingsViewModel.AboutTableItem>
    {
        public readonly string HtmlString;

        public AboutDetailViewModel(SettingsViewModel.AboutTableItem aboutItem) 
        : base(aboutItem)
        {
        }

        public AboutDetailViewModel(SettingsViewModel.AboutTableItem aboutItem, string htmlString) 
        : base(aboutItem)
        {
            HtmlString = htmlString;
        }

        public string Title => this.Model.Title;
        public string HtmlName => this.Model?.HtmlName;
        public string ImagePath => this.Model.ImagePath;
        /// <summary>
        /// True whenever no HTML was supplied: the one-argument constructor always leaves
        /// HtmlString null, and so does passing null explicitly.
        /// </summary>
        public bool IsBundle => HtmlString == null;
    }
}
