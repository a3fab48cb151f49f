/*
 * Contract that gives practice controllers the click actions, content container, view model and
 * hosting activity they need.
 */
using System;
using Android.Views;
using Android.Support.V4.App;
using Mobile.Core.ViewModel.Practice;

namespace Android.Core.Sources.Practice.Controllers
{
    public interface IPracticeCallbacks
    {
        Action OnSkipClick { get; }
        Action OnEnterClick { get; }
        Action OnGiveUpClick { get; }
        Action OnMircophoneClick { get; }
        View ContentContainer { get; }
        PracticeViewModel Model { get; }
        FragmentActivity Activity { get; }
    }
}
