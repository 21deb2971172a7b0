/*
 * Shows modal popups through RGPopup and turns the user's answer into an awaitable result. Each
 * Show method builds a popup view, wraps it in an AlertDialogBase, binds a popup model and hooks
 * button and close events that complete the wrapper's PageClosedTaskCompletionSource. Navigate
 * pushes the wrapper, waits on PageClosedTask and then pops it. The latest wrapper and its kind
 * are kept in fields so ClosePopupAsync can complete it from outside. Every completion checks the
 * task status first, so whichever event fires first decides the result and later ones are ignored.
 */
using Burkus.Mvvm.Maui;
using MasterLink.Entities.Enums;
using MasterLink.Interfaces;
using MasterLink.Popups;
using MasterLink.PopupModels;
using RGPopup.Maui.Pages;
using RGPopup.Maui.Services;

namespace MasterLink.Services
{
    public class AlertDialogService : IAlertDialogService
    {
        /// <summary>
        /// Holds only the most recently shown popup. Showing another popup replaces it, so
        /// ClosePopupAsync cannot reach an earlier one that is still open.
        /// </summary>
        private AlertDialogBase<object>? _popup;
        /// <summary>
        /// Chooses the value ClosePopupAsync completes with. True gives the PopupTwiceButtons value
        /// CloseButton; false gives null, which the input popup returns to its caller as a
        /// cancelled string.
        /// </summary>
        private bool _isOkCancelPopup;

        protected INavigationService navigationService { get; }
        protected ISettingsService settingsService { get; }

        public AlertDialogService(
            INavigationService navigationService,
            ISettingsService settingsService)
        {
            this.navigationService = navigationService;
            this.settingsService = settingsService;
        }

        /// <summary>
        /// Completes the current popup as if it were dismissed, which lets Navigate resume and pop
        /// it; it does not wait for the pop. It does nothing if no popup was ever shown or the
        /// popup already has a result.
        /// </summary>
        public void ClosePopupAsync()
        {
            if (_popup != null)
            {
                if (_isOkCancelPopup)
                {
                    // An unfinished TaskCompletionSource task reports WaitingForActivation.
                    // Checking it keeps SetResult from throwing InvalidOperationException when a
                    // button has already answered.
                    if (_popup.PageClosedTaskCompletionSource.Task.Status == TaskStatus.WaitingForActivation)
                    {
                        _popup.PageClosedTaskCompletionSource.SetResult(PopupTwiceButtons.CloseButton);
                    }
                }
                else
                {
                    if (_popup.PageClosedTaskCompletionSource.Task.Status == TaskStatus.WaitingForActivation)
                    {
                        _popup.PageClosedTaskCompletionSource.SetResult(null);
                    }
                }
            }
        }

        /// <summary>
        /// The left and right buttons map to the LeftButton and RightButton results, and closing
        /// through the popup model yields CloseButton. For example, a tap on the right button
        /// completes with RightButton, and the awaiting caller gets that value after the popup is
        /// popped.
        /// </summary>
        public async Task<PopupTwiceButtons> ShowOkCancelPopup(string title, string content, string leftButtonText, string rightButtonText)
        {
            _isOkCancelPopup = true;
            var popupContent = new OkCancelPopup(title, content, leftButtonText, rightButtonText);

            // The handlers capture the local copy, so they keep completing this popup even after a
            // later call replaces _popup.
            var popup = _popup = new AlertDialogBase<object>(popupContent);

            var popupModel = new OkCancelPopupModel(navigationService, settingsService);
            popupContent.LeftButtonEventHandler += (object sender, EventArgs obj) => {

                if (popup.PageClosedTaskCompletionSource.Task.Status == TaskStatus.WaitingForActivation)
                {
                    popup.PageClosedTaskCompletionSource.SetResult(PopupTwiceButtons.LeftButton);
                }

                return;
            };

            popupContent.RightButtonEventHandler += (object sender, EventArgs obj) => {

                if (popup.PageClosedTaskCompletionSource.Task.Status == TaskStatus.WaitingForActivation)
                {
                    popup.PageClosedTaskCompletionSource.SetResult(PopupTwiceButtons.RightButton);
                }


                return;
            };

            popupModel.PopupClosed += (object sender, EventArgs args) =>
            {
                if (popup.PageClosedTaskCompletionSource.Task.Status == TaskStatus.WaitingForActivation)
                {
                    popup.PageClosedTaskCompletionSource.SetResult(PopupTwiceButtons.CloseButton);
                }

                return;
            };

            popupContent.BindingContext = popupModel;

            return (PopupTwiceButtons)await Navigate(popup);
        }

        public async Task<PopupTwiceButtons> ShowOkPopup(string title, string content, string rightButtonText)
        {
            // This is set to true as for the two-button popup, so ClosePopupAsync also completes
            // this one with CloseButton.
            _isOkCancelPopup = true;
            var popupContent = new OkPopup(title, content, rightButtonText);

            var popup = _popup = new AlertDialogBase<object>(popupContent);


            var popupModel = new OkPopupModel(navigationService, settingsService);
            popupContent.RightButtonEventHandler += (object sender, EventArgs obj) => {

                if (popup.PageClosedTaskCompletionSource.Task.Status == TaskStatus.WaitingForActivation)
                {
                    popup.PageClosedTaskCompletionSource.SetResult(PopupTwiceButtons.RightButton);
                }


                return;
            };

            popupModel.PopupClosed += (object sender, EventArgs args) =>
            {
                if (popup.PageClosedTaskCompletionSource.Task.Status == TaskStatus.WaitingForActivation)
                {
                    popup.PageClosedTaskCompletionSource.SetResult(PopupTwiceButtons.CloseButton);
                }

                return;
            };

            popupContent.BindingContext = popupModel;

            return (PopupTwiceButtons)await Navigate(popup);
        }

        /// <summary>
        /// Returns the entered text when the action button is pressed with valid input. Returns
        /// null when the popup is closed through its model or through ClosePopupAsync.
        /// </summary>
        public async Task<string> ShowInputPopup(string title, 
            string failedValidationText, 
            string failedValidationSameText, 
            string buttonText,
            string checkedNames)
        {
            _isOkCancelPopup = false;
            var popupContent = new InputPopup(title, failedValidationText, failedValidationSameText, buttonText, checkedNames);
            var popupModel = new InputPopupModel(navigationService, settingsService);
            var popup = _popup = new AlertDialogBase<object>(popupContent);

            popupContent.ActionButtonEventHandler += (object sender, EventArgs obj) =>
            {
                // While IsValidated is false the tap is ignored and the popup stays open, so the
                // caller receives either validated text or null.
                if (popupModel.IsValidated)
                {
                    if (popup.PageClosedTaskCompletionSource.Task.Status == TaskStatus.WaitingForActivation)
                    {
                        popup.PageClosedTaskCompletionSource.SetResult(popupModel.InputString);
                    }
                }
                return;
            };

            popupModel.PopupClosed += (object sender, EventArgs args) =>
            {
                if (popup.PageClosedTaskCompletionSource.Task.Status == TaskStatus.WaitingForActivation)
                {
                    popup.PageClosedTaskCompletionSource.SetResult(null);
                }
                return;
            };

            popupContent.BindingContext = popupModel;

            // The cast from object passes null through unchanged for a cancelled input.
            return (string)await Navigate(popup);
        }

        /// <summary>
        /// The order matters: the push finishes before the wait, and the pop happens only once a
        /// result exists, so the popup stays visible until it is answered. PopAsync removes
        /// whichever popup is on top of RGPopup's stack.
        /// </summary>
        private async Task<T> Navigate<T>(AlertDialogBase<T> popup)
        {
            await PopupNavigation.Instance.PushAsync(popup);

            var result = await popup.PageClosedTask;
            await PopupNavigation.Instance.PopAsync();

            return result;
        }
    }
}
