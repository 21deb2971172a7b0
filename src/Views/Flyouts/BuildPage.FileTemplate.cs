/*
 * Builds the page and gives its item list two templates: the one from CreateNodeTemplate and one
 * built in code by LoadDataTemplate. Each data item gets a SwipeView. A left swipe reveals Remove.
 * The SwipeView holds a grid with a NodeItem showing the item's Name, a dots image with a Remove
 * context menu shown only on desktop, and a thin divider. Both Remove actions call the view
 * model's RemoveNodeCommand with the row's data item. Colors are looked up first in the page's
 * resources, then in the application's.
 */
using System.Collections.Generic;
using MasterLink.ApplicationResources;
using MasterLink.Controls.Items;
using MasterLink.ViewModels.Flyouts;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace MasterLink.Views.Flyouts;

public partial class BuildPage : BaseContentPage
{
	public BuildPage(BuildViewModel viewModel) : base(viewModel)
	{
		InitializeComponent();
		// Passing LoadDataTemplate as a factory delegate builds a new view tree for each item that
		// is shown, instead of one shared tree.
		FillItemTemplates(CreateNodeTemplate(), new DataTemplate(LoadDataTemplate));
	}

    private object LoadDataTemplate()
    {
        var elementContainer = new SwipeView();
        var nameScope = new NameScope();
        // Each item gets its own name scope, so the name "ContentViewCell" is found inside that
        // item's tree and does not clash across items.
        NameScope.SetNameScope(elementContainer, nameScope);

        var contentViewCell = new NodeItem();
        ((INameScope)nameScope).RegisterName("ContentViewCell", contentViewCell);
        if (contentViewCell.StyleId == null)
            contentViewCell.StyleId = "ContentViewCell";

        // In Reveal mode the swipe only uncovers the button, so removal needs a separate tap.
        var deletionMenu = new SwipeItems { Mode = SwipeMode.Reveal };
        var removeSwipeItem = new SwipeItem
        {
            BackgroundColor = (Color)GetStaticResource("SwipeRemoveColor"),
        };
        removeSwipeItem.SetBinding(MenuItem.CommandProperty, CreateRemoveNodeCommandBinding());
        // Binding to the NodeItem's BindingContext sends the data item shown in this row as the
        // command parameter.
        removeSwipeItem.SetBinding(MenuItem.CommandParameterProperty,
            new Binding("BindingContext", source: contentViewCell));
        removeSwipeItem.Text = AppResources.Remove;
        deletionMenu.Add(removeSwipeItem);
        elementContainer.LeftItems = deletionMenu;

        // Column 1 is fixed at 35 for the 25-wide menu image. Row 1 is 1 unit tall for the
        // divider. A RowSpacing of -1 pulls that row up against the content.
        var gridContentView = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(35)),
            },
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(new GridLength(1)),
            },
            RowSpacing = -1,
        };

        Grid.SetRow(contentViewCell, 0);
        Grid.SetColumn(contentViewCell, 0);
        contentViewCell.SetValue(NodeItem.ImageProperty, ImageSource.FromFile("document.png"));
        contentViewCell.SetBinding(NodeItem.TextProperty, new Binding("Name"));
        gridContentView.Children.Add(contentViewCell);

        var menuButton = new Image
        {
            HeightRequest = 25,
            HorizontalOptions = LayoutOptions.Center,
            IsVisible = DeviceInfo.Idiom == DeviceIdiom.Desktop,
            Source = ImageSource.FromFile("dots.png"),
            WidthRequest = 25,
        };
        Grid.SetRow(menuButton, 0);
        Grid.SetColumn(menuButton, 1);

        var removeNode = new MenuFlyoutItem();
        removeNode.SetBinding(MenuItem.CommandProperty, CreateRemoveNodeCommandBinding());
        removeNode.SetBinding(MenuItem.CommandParameterProperty,
            new Binding("BindingContext", source: contentViewCell));
        removeNode.Text = AppResources.Remove;

        var menuFlyout = new MenuFlyout();
        menuFlyout.Add(removeNode);
        FlyoutBase.SetContextFlyout(menuButton, menuFlyout);
        gridContentView.Children.Add(menuButton);

        // The 0.7-high line sits inside the 1-unit row and spans both columns.
        var boxView = new BoxView
        {
            BackgroundColor = (Color)GetStaticResource("DarkGreyOpacityColor"),
            HeightRequest = 0.7,
        };
        Grid.SetRow(boxView, 1);
        Grid.SetColumn(boxView, 0);
        Grid.SetColumnSpan(boxView, 2);
        gridContentView.Children.Add(boxView);

        elementContainer.Content = gridContentView;
        return elementContainer;
    }

    private static Binding CreateRemoveNodeCommandBinding()
    {
        // FindAncestorBindingContext walks up the visual tree to the first BindingContext of type
        // BuildViewModel, so the command comes from the page's view model and not from the item.
        return new Binding("RemoveNodeCommand",
            source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext,
                typeof(BuildViewModel)));
    }

    private object GetStaticResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        // A missing key, such as "SwipeRemoveColor", fails here while the item's view is built.
        throw new KeyNotFoundException($"StaticResource not found for key {key}");
    }
}
