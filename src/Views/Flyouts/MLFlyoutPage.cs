using MasterLink.ViewModels.Flyouts;

namespace MasterLink.Views.Flyouts
{
    /// <summary>
    /// The first screen: the menu as the flyout and the chosen page as the detail, Devices at
    /// first. The menu opens over the detail (OpenSideMenu).
    /// </summary>
    public class MLFlyoutPage : FlyoutPage
    {
        public MLFlyoutPage(FlyoutViewModel viewModel, FlyoutMenuPage flyoutMenuPage, DevicesPage devicesPage)
        {
            BindingContext = viewModel;
            FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover;
            Flyout = flyoutMenuPage;
            Detail = new NavigationPage(devicesPage);
        }
    }
}
