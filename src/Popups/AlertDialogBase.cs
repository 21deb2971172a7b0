using RGPopup.Maui.Pages;

namespace MasterLink.Popups;

/// <summary>
/// A popup page holding a popup view; PageClosedTask ends with the outcome the popup is closed with.
/// </summary>
public class AlertDialogBase<T> : PopupPage
{
    public AlertDialogBase(View content)
    {
        BackgroundColor = Color.FromArgb("#80000000");
        Content = content;
    }

    public TaskCompletionSource<T> PageClosedTaskCompletionSource { get; } = new();

    public Task<T> PageClosedTask => PageClosedTaskCompletionSource.Task;
}
