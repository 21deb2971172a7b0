/*
 * Collects a name in a MAUI popup: the input view's own validation runs first, then the name is
 * rejected if it matches any entry in a comma-separated list, ignoring case. The outcome goes into
 * the InputPopupModel binding context, and the host is notified through ActionButtonEventHandler.
 * Editing the text resets the model to valid and hides the error.
 */
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using MasterLink.ApplicationResources;
using MasterLink.PopupModels;

namespace MasterLink.Popups;

public partial class InputPopup : ContentView
{
    public static readonly BindableProperty ButtonTextProperty = BindableProperty.Create( propertyName: "ButtonText", returnType: typeof( string ), declaringType: typeof( InputPopup ), defaultBindingMode: BindingMode.TwoWay );

    public static readonly BindableProperty HeaderTitleProperty = BindableProperty.Create( propertyName: "HeaderTitle", returnType: typeof( string ), declaringType: typeof( InputPopup ), defaultBindingMode: BindingMode.TwoWay );

    public static readonly BindableProperty ValidationMessageProperty = BindableProperty.Create( propertyName: "ValidationMessage", returnType: typeof( string ), declaringType: typeof( InputPopup ), defaultBindingMode: BindingMode.TwoWay );
    /// <summary>
    /// Kept as one comma-separated string and split on each click; entries are not trimmed, so "a,
    /// b" yields " b".
    /// </summary>
    private string _checkedNames;
    private string _failedValidationSameText;

    public EventHandler ActionButtonEventHandler { get; set; }

    public string ButtonText
    {
        get => (string)GetValue( ButtonTextProperty );
        set => SetValue( ButtonTextProperty, value );
    }

    public string HeaderTitle
    {
        get => (string)GetValue( HeaderTitleProperty );
        set => SetValue( HeaderTitleProperty, value );
    }


    public string ValidationMessage
    {
        get => (string)GetValue( ValidationMessageProperty );
        set => SetValue( ValidationMessageProperty, value );
    }

    public InputPopup( string title, string failedValidationText, string failedValidationSameText, string buttonText, string checkedNames )
    {
        InitializeComponent();
        HeaderTitle = title;
        ButtonText = buttonText;
        _checkedNames = checkedNames;
        _failedValidationSameText = failedValidationSameText;
        ValidationMessage = failedValidationText;
    }

    private void ActionButton_Clicked( object sender, EventArgs e )
    {
        // BindingContext must be an InputPopupModel, or this cast throws.
        var popupModel = (InputPopupModel)BindingContext;

        popupModel.IsValidated = InputView.IsValidated;

        if( popupModel.IsValidated )
        {
            var existingNames = _checkedNames.Split( ',' );

            if( InputPopup.IsStringUnique( Input.Text, existingNames.ToList() ) )
            {
                popupModel.IsValidated = true;
            }
            else
            {
                popupModel.IsValidated = false;
                ValidText.Text = _failedValidationSameText;
                ValidText.IsVisible = true;
            }
        }

        // Invoked whether or not validation passed, so subscribers must check IsValidated
        // themselves.
        ActionButtonEventHandler?.Invoke( this, e );
    }

    private void Input_OnTextChanged( object sender, TextChangedEventArgs e )
    {
        ( (InputPopupModel)BindingContext ).IsValidated = true;
        ValidText.Text = string.Empty;
        ValidText.IsVisible = false;
    }

    public static bool IsStringUnique( string input, List<string> previousInputs )
    {
        // An empty list, or a single empty entry such as splitting an empty string gives, counts
        // as unique; otherwise matching ignores case, so "Home" collides with "home".
        return previousInputs.Count == 0 || previousInputs.Count == 1 && string.IsNullOrEmpty( previousInputs[0] )
            ? true
            : !previousInputs.Any( existingString => string.Equals( existingString, input, StringComparison.OrdinalIgnoreCase ) );
    }
}
