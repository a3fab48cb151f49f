// Stand-in for Bolts (Xamarin.Bolts.AppLinks): Bolts.AppLinks.
namespace Bolts
{
    public class AppLinks
    {
        public AppLinks()
        {
        }
    }
}
