/*
 * Contract for a fragment that reacts when the back button is pressed.
 */
namespace Android.Core
{

    public interface IFragmentBackPressed
    {
        void OnBackButtonPressed();
    }
}
