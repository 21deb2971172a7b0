/*
 * Declares view model hooks for view lifecycle stages, plus variants that take a start parameter
 * or deliver a result.
 */
namespace MasterLink.ViewModels
{
    public interface IViewModel
    {
        void ViewCreated();

        void ViewAppearing();

        void ViewAppeared();

        void ViewDisappearing();

        void ViewDisappeared();

        void ViewDestroy(bool viewFinishing = true);

        void Prepare();

        Task InitializeAsync();
    }

    public interface IViewModelResult<TResult> : IViewModel
    {
        /// <summary>
        /// Supplies the TaskCompletionSource through which a TResult is delivered.
        /// </summary>
        void SetCloseCompletionSource(TaskCompletionSource<TResult> taskCompletionSource);
    }

    public interface IViewModel<TParameter> : IViewModel
    {
        void Prepare(TParameter parameter);
    }
}
