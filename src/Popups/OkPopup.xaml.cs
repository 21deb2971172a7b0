/*
 * A popup with one button: the constructor loads the XAML layout and stores the title, message and
 * button caption in three bindable string properties. The click handler passes a button click on
 * to whatever handler a caller has assigned.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System;

namespace MasterLink.Popups;

public partial class OkPopup
{
    public static readonly BindableProperty RightButtonTextProperty =
       BindableProperty.Create(nameof(RightButtonText), typeof(string), typeof(OkPopup));

    /// <summary>
    /// Null until a caller assigns it, in which case a click does nothing.
    /// </summary>
    public EventHandler RightButtonEventHandler { get; set; }

    public string RightButtonText
    {
        get => (string)GetValue(RightButtonTextProperty);
        set => SetValue(RightButtonTextProperty, value);
    }

    public static readonly BindableProperty HeaderTitleProperty =
            BindableProperty.Create(nameof(HeaderTitle), typeof(string), typeof(OkPopup));

    public string HeaderTitle
    {
        get => (string)GetValue(HeaderTitleProperty);
        set => SetValue(HeaderTitleProperty, value);
    }

    public static readonly BindableProperty ContentTextProperty =
        BindableProperty.Create(nameof(ContentText), typeof(string), typeof(OkPopup));

    public string ContentText
    {
        get => (string)GetValue(ContentTextProperty);
        set => SetValue(ContentTextProperty, value);
    }

    public OkPopup(string title, string message, string rightButtonText)
    {
        InitializeComponent();
        HeaderTitle = title;
        RightButtonText = rightButtonText;
        ContentText = message;
    }

    private void RightButton_Clicked(object sender, EventArgs e)
    {
        // Sends the popup, not the button, as sender and passes the click's event arguments on
        // unchanged.
        RightButtonEventHandler?.Invoke(this, e);
    }
}
