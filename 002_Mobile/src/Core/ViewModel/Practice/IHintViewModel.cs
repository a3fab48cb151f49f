/*
 * Contract for a practice hint view model: its index path, backend hint, name, description, cost
 * and free flag, plus settable activated, used and confirmed state.
 */
using static SolvoVia.CoreFeedbackApi;
using Mobile.Core.Tools;
using Mobile.Tools;

namespace Mobile.Core.ViewModel.Practice
{
    public interface IHintViewModel
    {
        IndexPath IndexPath { get; }

        BaseHint Model { get; }

        string Name { get; }

        string Description { get; }

        float Cost { get; }

        bool IsFree { get; }

        bool IsActivated { get; set; }

        bool IsUsed { get; set; }

        bool Confirmed { get; set; }

        bool RequiresUserInput { get; }

        /// <summary>
        /// Both image members default alert to false when called without an argument.
        /// </summary>
        File GetImage(bool alert = false);

        string GetImagePath(bool alert = false);
    }
}
