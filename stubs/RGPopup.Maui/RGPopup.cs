// Stand-in for the RGPopup.Maui package: a popup page is shown over the window without leaving the
// page below it, so that page neither disappears nor appears again. The popups shown are kept, top
// last, in PopupStack, which is what a renderer of the window draws over it.
namespace RGPopup.Maui.Extensions
{
    public class PopupConfig
    {
        public Action BackPressHandler { get; set; }

        public bool FixKeyboardOverlap { get; set; }
    }

    public static class MauiAppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiRGPopup(this MauiAppBuilder builder, Action<PopupConfig> configure)
        {
            configure(new PopupConfig());
            return builder;
        }
    }
}

namespace RGPopup.Maui.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace RGPopup.Maui.Services
{
    using RGPopup.Maui.Pages;

    public class PopupNavigation
    {
        private readonly List<PopupPage> _popupStack = new();

        public static PopupNavigation Instance { get; } = new();

        public IReadOnlyList<PopupPage> PopupStack => _popupStack;

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            _popupStack.Add(page);
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            _popupStack.RemoveAt(_popupStack.Count - 1);
            return Task.CompletedTask;
        }
    }
}
