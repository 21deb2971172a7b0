/*
 * A view with this command set gets a tap recognizer that runs it.
 */
using System.Windows.Input;

namespace MasterLink.Helpers;

/// <summary>
/// Attached Command: a tap on the view it is set on runs it.
/// </summary>
public static class TappedGestureAttached
{
    public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached("Command",
        typeof(ICommand), typeof(TappedGestureAttached), null, propertyChanged: OnCommandChanged);

    public static ICommand GetCommand(BindableObject view) => (ICommand)view.GetValue(CommandProperty);

    public static void SetCommand(BindableObject view, ICommand value) => view.SetValue(CommandProperty, value);

    private static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // A bindable that is not a View has no gesture recognizers, so setting the property there
        // does nothing.
        if (bindable is not View view)
        {
            return;
        }

        // The view's first tap recognizer is reused, so setting the command again replaces it
        // instead of adding a second recognizer.
        var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
        if (tap is null)
        {
            tap = new TapGestureRecognizer();
            view.GestureRecognizers.Add(tap);
        }

        tap.Command = (ICommand)newValue;
    }
}
