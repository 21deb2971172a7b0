/*
 * Builds the item template for the build page's folder list. Each item is a swipe view wrapping a
 * grid that holds the node cell, a dots icon and a separator line. Removal is offered in two ways:
 * a left swipe item and a context flyout on the dots icon. Both are bound to RemoveNodeCommand on
 * the nearest ancestor whose binding context is a BuildViewModel, and both pass the row's node as
 * the parameter. Colors are resolved through GetResourceColor, which checks page resources before
 * application resources.
 */
using MasterLink.ApplicationResources;
using MasterLink.Controls;
using MasterLink.Controls.Items;
using MasterLink.Entities.Models;
using MasterLink.ViewModels.Flyouts;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace MasterLink.Views.Flyouts
{
    public partial class BuildPage : BaseContentPage
    {
        private DataTemplate CreateNodeTemplate()
        {
            // The factory runs once per realized item, so each row gets its own controls and its
            // own TapPressed subscription.
            return new DataTemplate(() =>
            {
                var swipeView = new SwipeView();
                var contentViewCell = new NodeItem { StyleId = "ContentViewCell" };

                var removeSwipeItem = new SwipeItem
                {
                    BackgroundColor = GetResourceColor("SwipeRemoveColor"),
                    Text = AppResources.Remove
                };
                removeSwipeItem.SetBinding(MenuItem.CommandProperty, new Binding("RemoveNodeCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(BuildViewModel))));
                // The parameter is the cell's BindingContext, which is the data item this row
                // displays, so the command receives the node to remove.
                removeSwipeItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("BindingContext", source: contentViewCell));

                // Reveal mode slides the content aside to expose the Remove item rather than
                // invoking it as soon as the swipe completes.
                var swipeItems = new SwipeItems { Mode = SwipeMode.Reveal };
                swipeItems.Add(removeSwipeItem);
                swipeView.LeftItems = swipeItems;

                // Row 0 sizes to the cell's content and row 1 is a one-unit strip for the
                // separator. Column 1 is a fixed 35 units wide for the dots icon.
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(new GridLength(35))
                    },
                    RowDefinitions =
                    {
                        new RowDefinition(GridLength.Auto),
                        new RowDefinition(new GridLength(1))
                    },
                    RowSpacing = -1
                };

                Grid.SetRow(contentViewCell, 0);
                Grid.SetColumn(contentViewCell, 0);
                contentViewCell.SetValue(NodeItem.ImageProperty, ImageSource.FromFile("folder.png"));
                contentViewCell.TapPressed += ContentViewCell_OnTapPressed;
                contentViewCell.SetBinding(NodeItem.TextProperty, new Binding("Name"));
                grid.Children.Add(contentViewCell);

                var dotsImage = new Image
                {
                    HeightRequest = 25,
                    WidthRequest = 25,
                    HorizontalOptions = LayoutOptions.Center,
                    IsVisible = DeviceInfo.Idiom == DeviceIdiom.Desktop,
                    Source = ImageSource.FromFile("dots.png")
                };
                Grid.SetRow(dotsImage, 0);
                Grid.SetColumn(dotsImage, 1);

                var removeMenuItem = new MenuFlyoutItem { Text = AppResources.Remove };
                removeMenuItem.SetBinding(MenuItem.CommandProperty, new Binding("RemoveNodeCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(BuildViewModel))));
                removeMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("BindingContext", source: contentViewCell));

                var menuFlyout = new MenuFlyout();
                menuFlyout.Add(removeMenuItem);
                // The context flyout opens on the platform's secondary action, such as a
                // right-click, on the dots icon.
                FlyoutBase.SetContextFlyout(dotsImage, menuFlyout);
                grid.Children.Add(dotsImage);

                var separator = new BoxView
                {
                    BackgroundColor = GetResourceColor("DarkGreyOpacityColor"),
                    HeightRequest = 0.7
                };
                Grid.SetRow(separator, 1);
                Grid.SetColumn(separator, 0);
                // Spanning both columns makes the separator run the full row width.
                Grid.SetColumnSpan(separator, 2);
                grid.Children.Add(separator);

                swipeView.Content = grid;
                return swipeView;
            });
        }

        private Color GetResourceColor(string key)
        {
            // The page dictionary is checked first, so a page-level key overrides an application
            // key with the same name. A value that exists but is not a Color falls through to the
            // next lookup.
            if (Resources != null && Resources.TryGetValue(key, out var value) && value is Color pageColor)
            {
                return pageColor;
            }

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value) && value is Color appColor)
            {
                return appColor;
            }

            // Null is returned when neither dictionary holds a Color under the key.
            return null;
        }
    }
}
