using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace MasterLink.Controls;

/// <summary>
/// PopupContainer
/// </summary>
public partial class PopupContainer
{
    /// <summary>
    /// Container Items
    /// </summary>
    public IList<View> ContainerItems { get; set; }

    public PopupContainer()
    {
        // InitializeComponent must run first because the collection handler writes into
        // ItemsContainer, which exists only after the XAML loads.
        InitializeComponent();

        // An observable collection lets items declared in XAML, which are added one at a time
        // after construction, show up in the body without any extra call from the page.
        var collection = new ObservableCollection<View>();

        // The handler is attached before the collection is assigned and before any item is added,
        // so no addition is ever missed.
        collection.CollectionChanged += ContainerItems_CollectionChanged;
        ContainerItems = collection;
    }

    /// <summary>
    /// Rebuilds the whole body on every change, so one Add with n items already present clears and
    /// re-adds all n+1 views. The rebuild runs for Add, Remove, Replace, Move and Reset alike, so
    /// ItemsContainer always mirrors ContainerItems in order.
    /// </summary>
    private void ContainerItems_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Clearing first keeps views that are still in the list from being added twice to
        // ItemsContainer.
        ItemsContainer.Children.Clear();

        // Reads ContainerItems instead of the event's sender, so this handler shows only the
        // collection created in the constructor while that is still the one assigned to
        // ContainerItems.
        foreach (var item in ContainerItems)
        {
            // Children get the popup's current context here, because items added after the popup
            // received its context would otherwise keep whatever context they had.
            item.BindingContext =
              BindingContext; // share the same binding context.

            ItemsContainer.Children.Add(item);
        }
    }

    /// <summary>
    /// Pushes a new popup context down to every child so that the body content and the header stay
    /// bound to the same object.
    /// </summary>
    protected override void OnBindingContextChanged()
    {
        // The base call runs first so that BindingContext already holds the new value when it is
        // copied to the children.
        base.OnBindingContextChanged();

        // Covers context changes that happen after items were added. Items added later get the
        // context in the collection handler, so together the two paths keep every child in step.
        foreach (var item in ContainerItems)
            item.BindingContext =
                BindingContext; // share the same binding context.
    }

    /// <summary>
    /// <para>HeaderTitle</para>
    /// <para>Title in Header Layout</para>
    /// </summary>
    public static readonly BindableProperty HeaderTitleProperty = BindableProperty.Create(nameof(HeaderTitle),
        typeof(string), typeof(PopupContainer), string.Empty, BindingMode.TwoWay);

    /// <summary>
    /// <para>HeaderColor</para>
    /// <para>Header BackgroundColor</para>
    /// </summary>
    public static readonly BindableProperty HeaderColorProperty = BindableProperty.Create(nameof(HeaderColor),
        typeof(Color), typeof(PopupContainer), null, BindingMode.TwoWay);

    /// <summary>
    /// <para>LeftIcon</para>
    /// <para>Icon on the Left-Hand Side of Header Layout</para>
    /// </summary>
    public static readonly BindableProperty LeftIconProperty = BindableProperty.Create(nameof(LeftIcon), typeof(string),
        typeof(PopupContainer), string.Empty, BindingMode.TwoWay);

    /// <summary>
    /// <para>LeftIconColor</para>
    /// <para>Color of the Icon</para>
    /// </summary>
    public static readonly BindableProperty LeftIconColorProperty = BindableProperty.Create(nameof(LeftIconColor), typeof(Color),
        typeof(PopupContainer), null, BindingMode.TwoWay);

    /// <summary>
    /// <para>LeftIconMargin</para>
    /// <para>Margin of the Icon</para>
    /// </summary>
    public static readonly BindableProperty LeftIconMarginProperty = BindableProperty.Create(nameof(LeftIconMargin),
        typeof(Thickness), typeof(PopupContainer), new Thickness(0, 0, 0, 0), BindingMode.TwoWay);

    /// <summary>
    /// <para>RightButtonVisibility</para>
    /// <para>Visibility of Right Icon in Header</para>
    /// </summary>
    public static readonly BindableProperty RightButtonVisibilityProperty = BindableProperty.Create(nameof(RightButtonVisibility),
        typeof(bool), typeof(PopupContainer), true, BindingMode.TwoWay);

    /// <summary>
    /// <para>LeftButtonVisibility</para>
    /// <para>Visibility of Left Icon in Header</para>
    /// </summary>
    public static readonly BindableProperty LeftButtonVisibilityProperty = BindableProperty.Create(nameof(LeftButtonVisibility),
        typeof(bool), typeof(PopupContainer), true, BindingMode.TwoWay);

    /// <summary>
    /// <para>RightIconCommand</para>
    /// <para>Command when Right Icon is Tapped</para>
    /// </summary>
    public static readonly BindableProperty RightIconCommandProperty = BindableProperty.Create(nameof(RightIconCommand),
        typeof(ICommand), typeof(PopupContainer), null, BindingMode.TwoWay);

    /// <summary>
    /// <para>LeftIconCommand</para>
    /// <para>Command when Left Icon is Tapped</para>
    /// </summary>
    public static readonly BindableProperty LeftIconCommandProperty = BindableProperty.Create(nameof(LeftIconCommand),
        typeof(ICommand), typeof(PopupContainer), null, BindingMode.TwoWay);

    /// <summary>
    /// <para>RightIcon</para>
    /// <para>Icon on the Right-Hand Side of Header</para>
    /// </summary>
    public static readonly BindableProperty RightIconProperty = BindableProperty.Create(nameof(RightIcon),
        typeof(ImageSource), typeof(PopupContainer), null, BindingMode.TwoWay);

    /// <summary>
    /// <para>LayoutHorizontalOptions</para>
    /// <para>Set the Horizontal Alignment Options of HeaderTitle</para>
    /// </summary>
    public static readonly BindableProperty HeaderTitleHorizontalOptionsProperty = BindableProperty.Create(nameof(HeaderTitleHorizontalOptions),
        typeof(LayoutOptions), typeof(PopupContainer), default, BindingMode.TwoWay);

    /// <summary>
    /// <para>HeaderTitleFontSize</para>
    /// <para>Set the Font Size of Header Title</para>
    /// </summary>
    public static readonly BindableProperty HeaderTitleFontSizeProperty = BindableProperty.Create(nameof(HeaderTitleFontSize),
        typeof(double), typeof(PopupContainer), 0.0, BindingMode.TwoWay);

    /// <summary>
    /// <para>Spacing</para>
    /// <para>Set the Spacing of Layouts</para>
    /// </summary>
    public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing),
        typeof(double), typeof(PopupContainer), 0.0, BindingMode.TwoWay);

    /// <summary>
    /// <para>HeaderLayoutHeightRequest</para>
    /// <para>Set the Height Request of Header Layout</para>
    /// </summary>
    public static readonly BindableProperty HeaderLayoutHeightRequestProperty = BindableProperty.Create(nameof(HeaderLayoutHeightRequest),
        typeof(double), typeof(PopupContainer), 0.0, BindingMode.TwoWay);

    /// <summary>
    /// <para>HeaderPadding</para>
    /// <para>Padding on the Header</para>
    /// </summary>
    public static readonly BindableProperty HeaderPaddingProperty = BindableProperty.Create(nameof(HeaderPadding),
        typeof(Thickness), typeof(PopupContainer), new Thickness(10,10,10,15), BindingMode.TwoWay);

    /// <summary>
    /// <para>BoxViewBGColor</para>
    /// <para>BackgroundColor of BoxView</para>
    /// </summary>
    public static readonly BindableProperty BoxViewBGColorProperty = BindableProperty.Create(nameof(BoxViewBGColor),
        typeof(Color), typeof(PopupContainer), null, BindingMode.TwoWay);

    /// <summary>
    /// <para>HeaderTitleColor</para>
    /// <para>Color of Header Title</para>
    /// </summary>
    public static readonly BindableProperty HeaderTitleColorProperty = BindableProperty.Create(nameof(HeaderTitleColor),
        typeof(Color), typeof(PopupContainer), Color.FromHex("#5F5A5A"), BindingMode.TwoWay);

    /// <summary>
    /// <para>IsHeaderVisible</para>
    /// <para>Show/Hide Header</para>
    /// </summary>
    public static readonly BindableProperty IsHeaderVisibleProperty = BindableProperty.Create( nameof(IsHeaderVisible),
           typeof(bool), typeof(PopupContainer), true, BindingMode.TwoWay);

    /// <summary>
    /// <para>HeaderTitle</para>
    /// <para>Title in Header Layout</para>
    /// </summary>
    public string HeaderTitle
    {
        get => (string)GetValue(HeaderTitleProperty);
        set => SetValue(HeaderTitleProperty, value);
    }

    /// <summary>
    /// <para>HeaderColor</para>
    /// <para>Header BackgroundColor</para>
    /// </summary>
    public Color HeaderColor
    {
        get => (Color)GetValue(HeaderColorProperty);
        set => SetValue(HeaderColorProperty, value);
    }

    /// <summary>
    /// <para>LeftIcon</para>
    /// <para>Icon on the Left-Hand Side of Header Layout</para>
    /// </summary>
    public string LeftIcon
    {
        get => (string)GetValue(LeftIconProperty);
        set => SetValue(LeftIconProperty, value);
    }

    /// <summary>
    /// <para>LeftIconColor</para>
    /// <para>Color of the Icon</para>
    /// </summary>
    public Color LeftIconColor
    {
        get => (Color)GetValue(LeftIconColorProperty);
        set => SetValue(LeftIconColorProperty, value);
    }

    /// <summary>
    /// <para>LeftIconMargin</para>
    /// <para>Margin of the Icon</para>
    /// </summary>
    public Thickness LeftIconMargin
    {
        get => (Thickness)GetValue(LeftIconMarginProperty);
        set => SetValue(LeftIconMarginProperty, value);
    }

    /// <summary>
    /// <para>RightButtonVisibility</para>
    /// <para>Visibility of Right Icon in Header</para>
    /// </summary>
    public bool RightButtonVisibility
    {
        // The XAML binds this to the image that shows RightIcon and runs RightIconCommand.
        get => (bool)GetValue(RightButtonVisibilityProperty);
        set => SetValue(RightButtonVisibilityProperty, value);
    }

    /// <summary>
    /// <para>LeftButtonVisibility</para>
    /// <para>Visibility of Left Icon in Header</para>
    /// </summary>
    public bool LeftButtonVisibility
    {
        get => (bool)GetValue(LeftButtonVisibilityProperty);
        set => SetValue(LeftButtonVisibilityProperty, value);
    }

    /// <summary>
    /// <para>RightIconCommand</para>
    /// <para>Command when Right Icon is Tapped</para>
    /// </summary>
    public ICommand RightIconCommand
    {
        get => (ICommand)GetValue(RightIconCommandProperty);
        set => SetValue(RightIconCommandProperty, value);
    }

    /// <summary>
    /// <para>LeftIconCommand</para>
    /// <para>Command when Left Icon is Tapped</para>
    /// </summary>
    public ICommand LeftIconCommand
    {
        get => (ICommand)GetValue(LeftIconCommandProperty);
        set => SetValue(LeftIconCommandProperty, value);
    }

    /// <summary>
    /// <para>RightIcon</para>
    /// <para>Icon on the Right-Hand Side of Header</para>
    /// </summary>
    public ImageSource RightIcon
    {
        // The XAML shows this image in the first column, which is at the left edge of the header.
        get => (ImageSource)GetValue(RightIconProperty);
        set => SetValue(RightIconProperty, value);
    }

    /// <summary>
    /// <para>LayoutHorizontalOptions</para>
    /// <para>Set the Horizontal Alignment Options of HeaderTitle</para>
    /// </summary>
    public LayoutOptions HeaderTitleHorizontalOptions
    {
        // This value is bound to the title's HorizontalOptions. Because the title spans all three
        // columns, it is placed against the full header width.
        get => (LayoutOptions)GetValue(HeaderTitleHorizontalOptionsProperty);
        set => SetValue(HeaderTitleHorizontalOptionsProperty, value);
    }

    /// <summary>
    /// <para>HeaderTitleFontSize</para>
    /// <para>Set the Font Size of Header Title</para>
    /// </summary>
    public double HeaderTitleFontSize
    {
        // This value is bound to the title label's FontSize and overrides the size from
        // TitleLabelStyle. The default of 0.0 is passed straight through to the label.
        get => (double)GetValue(HeaderTitleFontSizeProperty);
        set => SetValue(HeaderTitleFontSizeProperty, value);
    }

    /// <summary>
    /// <para>Spacing</para>
    /// <para>Set the Spacing of Layouts</para>
    /// </summary>
    public double Spacing
    {
        // This value is bound to the spacing between the body children. The default of 0 makes
        // them touch unless Padding or Margin on the children says otherwise.
        get => (double)GetValue(SpacingProperty);
        set => SetValue(SpacingProperty, value);
    }

    /// <summary>
    /// <para>HeaderLayoutHeightRequest</para>
    /// <para>Set the Height Request of Header Layout</para>
    /// </summary>
    public double HeaderLayoutHeightRequest
    {
        // The header grid binds its HeightRequest to this value. The header row itself is a fixed
        // 38, so values above 38 do not make the band taller.
        get => (double)GetValue(HeaderLayoutHeightRequestProperty);
        set => SetValue(HeaderLayoutHeightRequestProperty, value);
    }

    /// <summary>
    /// <para>HeaderPadding</para>
    /// <para>Padding on the Header</para>
    /// </summary>
    public Thickness HeaderPadding
    {
        get => (Thickness)GetValue(HeaderPaddingProperty);
        set => SetValue(HeaderPaddingProperty, value);
    }

    /// <summary>
    /// <para>BoxViewBGColor</para>
    /// <para>BackgroundColor of BoxView</para>
    /// </summary>
    public Color BoxViewBGColor
    {
        get => (Color)GetValue(BoxViewBGColorProperty);
        set => SetValue(BoxViewBGColorProperty, value);
    }

    /// <summary>
    /// <para>HeaderTitleColor</para>
    /// <para>Color of Header Title</para>
    /// </summary>
    public Color HeaderTitleColor
    {
        // This value is bound to the title's TextColor and overrides any color from
        // TitleLabelStyle, with #5F5A5A as the default.
        get => (Color)GetValue(HeaderTitleColorProperty);
        set => SetValue(HeaderTitleColorProperty, value);
    }

    /// <summary>
    /// <para>IsHeaderVisible</para>
    /// <para>Show/Hide Header</para>
    /// </summary>
    public bool IsHeaderVisible
    {
        get => (bool)GetValue(IsHeaderVisibleProperty);
        set => SetValue(IsHeaderVisibleProperty, value);
    }

    /// <summary>
    /// This handler is attached to the image in the third header column, which shows a fixed image
    /// and is always visible.
    /// </summary>
    private void LeftIcon_OnTapped(object? sender, EventArgs e)
    {
        // A null command makes the tap do nothing. The command parameter is always null, so a
        // command that needs a parameter gets none from here.
        LeftIconCommand?.Execute(null);
    }

    /// <summary>
    /// This handler is attached to the image in the first header column, whose source is RightIcon
    /// and whose visibility is RightButtonVisibility.
    /// </summary>
    private void RightIcon_OnTapped(object? sender, EventArgs e)
    {
        // As with the other icon, a missing command makes the tap do nothing, and the parameter is
        // always null.
        RightIconCommand?.Execute(null);
    }
}
