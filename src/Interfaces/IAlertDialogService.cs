using MasterLink.Entities.Enums;

namespace MasterLink.Interfaces
{
    /// <summary>
    /// Shared contract for the app's modal popups; the Task-returning members complete only when
    /// the user answers, so callers must await them before acting on the choice.
    /// </summary>
    public interface IAlertDialogService
    {
        /// <summary>
        /// Finishing AlertDialog if user click on background
        /// </summary>
        void ClosePopupAsync();

        /// <summary>
        /// Popup view with title, content and 2 buttons - OK and Cancel
        /// </summary>
        /// <param name="title">Popup title</param>
        /// <param name="content">Popup content</param>
        /// <param name="leftButtonText">Left button text</param>
        /// <param name="rightButtonText">Right button text</param>
        /// <returns></returns>
        Task<PopupTwiceButtons> ShowOkCancelPopup(string title, string content, string leftButtonText, string rightButtonText);

        /// <summary>
        /// Popup view with title, content and an OK button
        /// </summary>
        /// <param name="title">Popup title</param>
        /// <param name="content">Popup content</param>
        /// <param name="rightButtonText">Right button text</param>
        /// <returns></returns>
        Task<PopupTwiceButtons> ShowOkPopup(string title, string content, string rightButtonText);

        /// <summary>
        /// Popup view with title, input field and a button
        /// </summary>
        /// <param name="title">Popup title</param>
        /// <param name="failedValidationText">Text, if input text is empty</param>
        /// <param name="failedValidationSameText">Text, if node with same name already exist</param>
        /// <param name="buttonText">Right button text</param>
        /// <param name="checkedNames">Names of existing nodes</param>
        /// <returns></returns>
        Task<string> ShowInputPopup(string title, string failedValidationText, string failedValidationSameText, string buttonText, string checkedNames = "");
    }
}
