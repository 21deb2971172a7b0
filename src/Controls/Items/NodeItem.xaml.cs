/*
 * A reusable row view for a node, whose text, image, font size, padding, file flag and details
 * text are bindable properties set by the parent. A tap on the view toggles the details label and
 * swaps the arrow image between up and down. Two commands take the row's model: one raises
 * TapPressed so the owner can open details, and the other flips the model's selection for folders
 * on non-desktop devices.
 */
using System;
using MasterLink.Entities.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace MasterLink.Controls.Items;

public partial class NodeItem : ContentView
{
    /// <summary>
    /// Starts false, so the first tap shows the details label and switches the arrow to the up
    /// image.
    /// </summary>
    private bool _isDetailsExpanded;

    /// <summary>
    /// Each read of this property builds a new command, which passes its parameter to
    /// OnOpenDetails.
    /// </summary>
    public Command<RootNodeListItem> OpenDetailsCommand => new(OnOpenDetails);

    private void OnOpenDetails(RootNodeListItem model)
    {
        // Forwards the model to the TapPressed subscribers and does nothing when there are none.
        TapPressed?.Invoke(this,model);
    }

    /// <summary>
    /// The command is typed to RootNodeListItem, so its parameter must be that model.
    /// </summary>
    public Command SelectCommand => new Command<RootNodeListItem>(OnSelect);

    private void OnSelect(RootNodeListItem model)
    {
        // Only folders toggle, and only off desktop; on desktop, or for files, the selection stays
        // unchanged.
        if (model.IsFolder && DeviceInfo.Idiom != DeviceIdiom.Desktop)
        {
            model.IsSelected = !model.IsSelected;
        }
    }

    public event EventHandler<RootNodeListItem> TapPressed;
   
    public Thickness ControlPadding
    {
        get { return (Thickness)GetValue(ControlPaddingProperty); }
        set { SetValue(ControlPaddingProperty, value); }
    }

    public static readonly BindableProperty ControlPaddingProperty =
        BindableProperty.Create(nameof(ControlPadding), typeof(Thickness), typeof(NodeItem), default(Thickness),
            BindingMode.OneWay);

    /// <summary>
    /// Runs after the new value is stored, so FileDetails already equals newvalue here. A null or
    /// whitespace value leaves the label's previous text in place.
    /// </summary>
    static void FileDetailsPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
{
    var control = (NodeItem)bindable;
    if (control != null)
    {
        if (!string.IsNullOrWhiteSpace(control.FileDetails))
        {
            if (newvalue != null)
            {
                control.DetailsLabel.Text = newvalue.ToString();
            }
        }
        
    }
}
    public string FileDetails
    {
        get => (string)GetValue(FileDetailsProperty);
        set => SetValue(FileDetailsProperty, value);
    }

    public static readonly BindableProperty FileDetailsProperty =
        BindableProperty.Create(nameof(FileDetails),
            typeof(string),
            typeof(NodeItem),
            null,
            BindingMode.OneWay, propertyChanged: FileDetailsPropertyChanged);

    
    public bool IsFileNode
    {
        get => (bool)GetValue(IsFileNodeProperty);
        set => SetValue(IsFileNodeProperty, value);
    }

    public static readonly BindableProperty IsFileNodeProperty =
        BindableProperty.Create(nameof(IsFileNode),
            typeof(bool),
            typeof(NodeItem),
            false,
            BindingMode.OneWay);
    
    public ImageSource Image
    {
        get => (ImageSource)GetValue(ImageProperty);
        set => SetValue(ImageProperty, value);
    }

    public static readonly BindableProperty ImageProperty =
        BindableProperty.Create(nameof(Image),
            typeof(ImageSource),
            typeof(NodeItem),
            null,
            BindingMode.OneWay);

    public double FontSize
    {
        get => (double)GetValue(FontSizeProperty);
        set => SetValue(FontSizeProperty, value);
    }

    /// <summary>
    /// Rows that never set FontSize use 17.
    /// </summary>
    public static readonly BindableProperty FontSizeProperty =
        BindableProperty.Create(nameof(FontSize),typeof(double),typeof(NodeItem),17.00);
    
    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text),
            typeof(string),
            typeof(NodeItem),
            null,
            BindingMode.OneWay);
    
    public NodeItem()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The label's visibility and the arrow image both follow the flag. Starting hidden, one tap
    /// shows the label with the up arrow, and a second tap hides it with the down arrow.
    /// </summary>
    private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
    {
        DetailsLabel.IsVisible = !_isDetailsExpanded;
        _isDetailsExpanded = !_isDetailsExpanded;
        DetailsImage.Source = _isDetailsExpanded
            ? ImageSource.FromFile("details_arrow_up.png")
            : ImageSource.FromFile("details_arrow_down.png");
    }
}
