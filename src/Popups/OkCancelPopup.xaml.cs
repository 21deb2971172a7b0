/*
 * Each text of the popup lives in a bindable property, so its XAML can bind to it. The constructor
 * fills all four after InitializeComponent. A button click does no more than pass on to its
 * handler property, with the popup as sender; while that property is null the click does nothing.
 */
namespace MasterLink.Popups;

/// <summary>
/// As OkPopup, with a left and a right button, each telling its own handler when it is clicked.
/// </summary>
public partial class OkCancelPopup
{
    public static readonly BindableProperty LeftButtonTextProperty =
        BindableProperty.Create(nameof(LeftButtonText), typeof(string), typeof(OkCancelPopup));

    public static readonly BindableProperty RightButtonTextProperty =
        BindableProperty.Create(nameof(RightButtonText), typeof(string), typeof(OkCancelPopup));

    public static readonly BindableProperty HeaderTitleProperty =
        BindableProperty.Create(nameof(HeaderTitle), typeof(string), typeof(OkCancelPopup));

    public static readonly BindableProperty ContentTextProperty =
        BindableProperty.Create(nameof(ContentText), typeof(string), typeof(OkCancelPopup));

    public OkCancelPopup(string title, string message, string leftButtonText, string rightButtonText)
    {
        // The texts set after this reach the controls already loaded because they are bindable
        // properties that raise change notifications.
        InitializeComponent();
        HeaderTitle = title;
        ContentText = message;
        LeftButtonText = leftButtonText;
        RightButtonText = rightButtonText;
    }

    /// <summary>
    /// The caller sets these after construction; a click before then is dropped without error.
    /// </summary>
    public EventHandler LeftButtonEventHandler { get; set; }

    public EventHandler RightButtonEventHandler { get; set; }

    public string LeftButtonText
    {
        get => (string)GetValue(LeftButtonTextProperty);
        set => SetValue(LeftButtonTextProperty, value);
    }

    public string RightButtonText
    {
        get => (string)GetValue(RightButtonTextProperty);
        set => SetValue(RightButtonTextProperty, value);
    }

    public string HeaderTitle
    {
        get => (string)GetValue(HeaderTitleProperty);
        set => SetValue(HeaderTitleProperty, value);
    }

    public string ContentText
    {
        get => (string)GetValue(ContentTextProperty);
        set => SetValue(ContentTextProperty, value);
    }

    /// <summary>
    /// The popup, not the clicked button, is sent as sender, so a handler can reach the popup it
    /// came from.
    /// </summary>
    private void LeftButton_Clicked(object sender, EventArgs e) => LeftButtonEventHandler?.Invoke(this, e);

    private void RightButton_Clicked(object sender, EventArgs e) => RightButtonEventHandler?.Invoke(this, e);
}
