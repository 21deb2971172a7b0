/*
 * Passes a tapped list node from this page to its view model's TapItemCommand, leaving the tap
 * handling to the view model.
 */
using MasterLink.Entities.Models;
using MasterLink.ViewModels.Flyouts;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.Controls.Xaml;

namespace MasterLink.Views.Flyouts;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class BuildPage : BaseContentPage
{
    /// <summary>
    /// BindingContext must be a BuildViewModel: another type fails the cast, and a null context
    /// fails when reading TapItemCommand.
    /// </summary>
    protected override void ContentViewCell_OnTapPressed(object sender, RootNodeListItem node) =>
        ((BuildViewModel)BindingContext).TapItemCommand.Execute(node);
}
