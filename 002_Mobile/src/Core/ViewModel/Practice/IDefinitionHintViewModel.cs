/*
 * Contract for a definition hint: its title, activation title and definition text.
 */
namespace Mobile.Core.ViewModel.Practice
{
    public interface IDefinitionHintViewModel
    {
        string Title { get; }
        string ActivationTitle { get; }

        string Definition { get; }
    }
}
