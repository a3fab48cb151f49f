/*
 * Contract for views that reload synchronously, the counterpart of IAsyncReloadView.
 */
namespace Mobile.Interface
{
    public interface IReloadView
    {
        void Reload();
    }
}
