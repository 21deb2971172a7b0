/*
 * Builds, in code, the template for one file node of the measurements tree: a swipe view around a
 * grid that holds the node item, a more-options image and a thin separator. The node item reads
 * its file details and name from the node's binding context. Remove and rename are offered both as
 * left swipe items and as a context menu on the image. Each of them binds its command to the
 * page's MeasurementsViewModel and passes the node's data as the parameter.
 */
using MasterLink.ApplicationResources;
using MasterLink.Controls.Items;
using MasterLink.ViewModels.Flyouts;
using Microsoft.Maui.Devices;

namespace MasterLink.Views.Flyouts;

public partial class MeasurementsPage : BaseContentPage
{
    /// <summary>
    /// Creates the node view for the tree view.
    /// </summary>
    /// <returns>A <see cref="View"/> representing the node in the UI.</returns>
    private View CreateNodeView()
    {
        // init - Content View Cell, retrieves its data from the binding context of the node
        NodeItem contentViewCell = new NodeItem
        {
            StyleId = "ContentViewCell"
        };
        // Row 0, column 0 is the star-width column, so the node item fills all the width that the
        // 35-unit options column leaves.
        Grid.SetRow(contentViewCell, 0);
        Grid.SetColumn(contentViewCell, 0);
        contentViewCell.SetBinding(NodeItem.FileDetailsProperty, new Binding("FileDetails"));
        // The image and the file flag are fixed values rather than bindings, so every node built
        // here is shown as a file.
        contentViewCell.SetValue(NodeItem.ImageProperty, ImageSource.FromFile("document.png"));
        contentViewCell.SetValue(NodeItem.IsFileNodeProperty, true);
        contentViewCell.SetBinding(NodeItem.TextProperty, new Binding("Name"));

        // swipe items, their commands come from the view model of the page
        SwipeItem removeSwipeItem = new SwipeItem
        {
            BackgroundColor = (Color)App.Current!.Resources["SwipeRemoveColor"],
            Text = AppResources.Remove
        };
        // FindAncestorBindingContext walks up the visual tree to the first binding context of type
        // MeasurementsViewModel, so the command comes from the page's view model and not from the
        // node's own data object.
        removeSwipeItem.SetBinding(MenuItem.CommandProperty, new Binding("RemoveNodeCommand",
            source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext,
                typeof(MeasurementsViewModel))));
        // Binding to the cell's BindingContext passes the node's data object as the parameter, so
        // the command knows which node to act on and follows the cell if its context changes.
        removeSwipeItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("BindingContext", source: contentViewCell));

        SwipeItem renameSwipeItem = new SwipeItem
        {
            BackgroundColor = (Color)App.Current.Resources["SwipeDetailsColor"],
            Text = AppResources.Rename
        };
        renameSwipeItem.SetBinding(MenuItem.CommandProperty, new Binding("RenameNodeCommand",
            source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext,
                typeof(MeasurementsViewModel))));
        renameSwipeItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("BindingContext", source: contentViewCell));

        // context menu items of the more options image
        MenuFlyoutItem removeMenuItem = new MenuFlyoutItem
        {
            Text = AppResources.Remove
        };
        // The menu items repeat the swipe bindings, so the same two commands with the same
        // parameter are reached without swiping.
        removeMenuItem.SetBinding(MenuItem.CommandProperty, new Binding("RemoveNodeCommand",
            source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext,
                typeof(MeasurementsViewModel))));
        removeMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("BindingContext", source: contentViewCell));

        MenuFlyoutItem renameMenuItem = new MenuFlyoutItem
        {
            Text = AppResources.Rename
        };
        renameMenuItem.SetBinding(MenuItem.CommandProperty, new Binding("RenameNodeCommand",
            source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext,
                typeof(MeasurementsViewModel))));
        renameMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("BindingContext", source: contentViewCell));

        // The image, and with it the context menu, is visible only on the desktop idiom; other
        // idioms reach these actions through the swipe items.
        Image moreOptionsImage = new Image
        {
            Margin = new Thickness(0, 8, 0, 0),
            HeightRequest = 25,
            HorizontalOptions = LayoutOptions.Center,
            IsVisible = DeviceInfo.Idiom == DeviceIdiom.Desktop,
            Source = ImageSource.FromFile("dots.png"),
            VerticalOptions = LayoutOptions.Start,
            WidthRequest = 25
        };
        Grid.SetRow(moreOptionsImage, 0);
        Grid.SetColumn(moreOptionsImage, 1);
        FlyoutBase.SetContextFlyout(moreOptionsImage, new MenuFlyout
        {
            removeMenuItem,
            renameMenuItem
        });

        BoxView separatorBoxView = new BoxView
        {
            BackgroundColor = (Color)App.Current.Resources["DarkGreyOpacityColor"],
            HeightRequest = 0.7
        };
        // Row 1 is a fixed 1 unit high, so the 0.7 height request fits inside it, and the column
        // span draws the line under both columns.
        Grid.SetRow(separatorBoxView, 1);
        Grid.SetColumn(separatorBoxView, 0);
        Grid.SetColumnSpan(separatorBoxView, 2);

        // The grid's RowSpacing of -1 pulls the separator row up by one unit, so it overlaps the
        // bottom edge of the content row and leaves no gap.
        SwipeView nodeSwipeView = new SwipeView
        {
            LeftItems = new SwipeItems(new[]
            {
                removeSwipeItem,
                renameSwipeItem
            })
            {
                // Reveal mode keeps the swipe items open after the swipe until the user picks one,
                // instead of running an item right away.
                Mode = SwipeMode.Reveal
            },
            Content = new Grid
            {
                ColumnDefinitions = 
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(35) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) }
                },
                RowSpacing = -1,
                Children =
                {
                    contentViewCell,
                    moreOptionsImage,
                    separatorBoxView
                }
            }
        };

        // return the item
        return nodeSwipeView;
    }
}
