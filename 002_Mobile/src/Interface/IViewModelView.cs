/*
 * Contract for views that reload from a supplied view model of type TViewModel.
 */
namespace Mobile.Interface
{
    public interface IViewModelView<TViewModel>
    {
        void Reload(TViewModel viewModel);
    }
}
