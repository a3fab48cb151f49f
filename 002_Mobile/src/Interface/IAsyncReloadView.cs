/*
 * Contract for views whose Reload is asynchronous and returns an awaitable Task.
 */
using System.Threading.Tasks;

namespace Mobile.Interface
{
    public interface IAsyncReloadView
    {
        Task Reload();
    }
}
