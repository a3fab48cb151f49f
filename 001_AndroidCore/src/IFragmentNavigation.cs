/*
 * Contract for a fragment that is told when it reappears from the back stack.
 */
namespace Android.Core
{
    public interface IFragmentNavigation
    {
        void DidAppearFromBackStack();
    }

}
