/*
 * Starts the app and checks the window's described layout. It then chooses each menu item in turn,
 * checks that its page shows with only that item selected, and finally opens the menu from the
 * build page.
 */
using MasterLink.ViewModels;
using MasterLink.ViewModels.Flyouts;
using MasterLink.Views.Flyouts;

namespace MasterLink.Tests;

public class StartTests
{
    [Fact]
    public async Task The_window_shows_the_menu_with_devices_and_each_item_shows_its_page()
    {
        var app = TestApp.Start();

        var window = await app.Ui(app.Host.Describe);
        Assert.Contains("Window: NavigationPage > MLFlyoutPage", window);
        // The brackets mark the selected item, and Devices is the one selected at start.
        Assert.Contains("Menu: [Devices] | Customers | Users | Build | Measurements | Logger data | Settings", window);
        Assert.Contains("Detail: DevicesPage", window);

        var menu = (FlyoutMenuViewModel)app.Flyout.Flyout.BindingContext;
        foreach (var item in menu.MenuItems)
        {
            await app.Choose<BaseViewModel>(item.TargetType);
            Assert.IsType(item.TargetType, app.Detail);
            Assert.Equal(new[] { item }, menu.MenuItems.Where(i => i.IsSelected));
        }

        var build = await app.Choose<BuildViewModel>(typeof(BuildPage));
        // A fresh build tree holds a single root item.
        Assert.Single(build.RootNodeItemsList);
        await app.Ui(() => build.OpenMenuCommand.ExecuteAsync(null));
        Assert.True(app.Flyout.IsPresented);
    }
}
