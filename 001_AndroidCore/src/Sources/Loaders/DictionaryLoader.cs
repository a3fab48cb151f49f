/*
 * Runs a dictionary view model's asynchronous fetch on an Android loader thread and hands back the
 * filled view model inside a Java object. The wrapper is kept on the loader, so later starts
 * redeliver it instead of fetching again.
 */
using Android.Content;
using Android.Support.V4.Content;
using Java.Lang;
using Mobile.Core.ViewModel.Dictionary;
using MobileBackend.DictionaryApi;
using System.Threading.Tasks;

namespace Android.Core.Sources.Loaders
{
    class DictionaryLoader : AsyncTaskLoader
    {
        public ResultWrapper ResultWrapper;

        private readonly DictionaryViewModel mViewModel;

        public DictionaryLoader(Context context, DictionaryViewModel model)
            : base(context)
        {
            mViewModel = model;
        }

        protected override void OnStartLoading()
        {
            // A null wrapper means no load has finished yet, so a background load is forced.
            if (ResultWrapper == null)
            {
                ForceLoad();
            }
            else
            {
                DeliverResult(ResultWrapper);
            }
        }

        public override Object LoadInBackground()
        {
            var task = Task.Run(async () => await mViewModel.FetchAsync());

            task.Wait();

            ResultWrapper = new ResultWrapper(mViewModel);
            return ResultWrapper;
        }
    }

    /// <summary>
    /// Derives from Java.Lang.Object so the view model can travel through the loader's Object-typed
    /// result.
    /// </summary>
    public class ResultWrapper : Object
    {
        public DictionaryViewModel DictionaryViewModel { get; private set; }

        public ResultWrapper(DictionaryViewModel dictionaryViewModel)
        {
            DictionaryViewModel = dictionaryViewModel;
        }
    }
}
