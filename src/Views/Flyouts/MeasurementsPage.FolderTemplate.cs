using MasterLink.ApplicationResources;
using MasterLink.Controls.Items;
using MasterLink.ViewModels.Flyouts;
#if IOS || ANDROID
using CommunityToolkit.Maui.Views;
#endif
#if MACCATALYST
using MasterLink.Helpers.MacCatalyst.Popup;
#endif

namespace MasterLink.Views.Flyouts;

public partial class MeasurementsPage : BaseContentPage
{
	public MeasurementsPage()
	{
		InitializeComponent();

		Title = AppResources.Measurements;
		SearchBarFilter = AppResources.Name;
		FillItemTemplates(CreateNodeItemTemplate(), new DataTemplate(CreateNodeView));
	}

	private DataTemplate CreateNodeItemTemplate()
	{
		return new DataTemplate(() =>
		{
			var swipeView = new SwipeView();

			var contentViewCell = new NodeItem();

			var removeSwipeItem = new SwipeItem
			{
				BackgroundColor = GetResourceColor("SwipeRemoveColor"),
				Text = AppResources.Remove
			};
			removeSwipeItem.SetBinding(MenuItem.CommandProperty, CreateViewModelBinding("RemoveNodeCommand"));
			removeSwipeItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("BindingContext", source: contentViewCell));

			var renameSwipeItem = new SwipeItem
			{
				BackgroundColor = GetResourceColor("SwipeDetailsColor"),
				Text = AppResources.Rename
			};
			renameSwipeItem.SetBinding(MenuItem.CommandProperty, CreateViewModelBinding("RenameNodeCommand"));
			renameSwipeItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("BindingContext", source: contentViewCell));

			var swipeItems = new SwipeItems
			{
				Mode = SwipeMode.Reveal
			};
			swipeItems.Add(removeSwipeItem);
			swipeItems.Add(renameSwipeItem);
			swipeView.LeftItems = swipeItems;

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

			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += TapGestureRecognizer_OnTapped;
			dotsImage.GestureRecognizers.Add(tapGestureRecognizer);

			var removeMenuItem = new MenuFlyoutItem
			{
				Text = AppResources.Remove
			};
			removeMenuItem.SetBinding(MenuItem.CommandProperty, CreateViewModelBinding("RemoveNodeCommand"));
			removeMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("BindingContext", source: contentViewCell));

			var renameMenuItem = new MenuFlyoutItem
			{
				Text = AppResources.Rename
			};
			renameMenuItem.SetBinding(MenuItem.CommandProperty, CreateViewModelBinding("RenameNodeCommand"));
			renameMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("BindingContext", source: contentViewCell));

			var menuFlyout = new MenuFlyout();
			menuFlyout.Add(removeMenuItem);
			menuFlyout.Add(renameMenuItem);
			FlyoutBase.SetContextFlyout(dotsImage, menuFlyout);
			grid.Children.Add(dotsImage);

			var separator = new BoxView
			{
				BackgroundColor = GetResourceColor("DarkGreyOpacityColor"),
				HeightRequest = 0.7
			};
			Grid.SetRow(separator, 1);
			Grid.SetColumn(separator, 0);
			Grid.SetColumnSpan(separator, 2);
			grid.Children.Add(separator);

			swipeView.Content = grid;
			return swipeView;
		});
	}

	private static Binding CreateViewModelBinding(string path)
	{
		return new Binding(path, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(MeasurementsViewModel)));
	}

	private Color GetResourceColor(string key)
	{
		if (Resources.TryGetValue(key, out var value) || Application.Current?.Resources.TryGetValue(key, out value) == true)
		{
			return (Color)value;
		}

		return null;
	}
}
