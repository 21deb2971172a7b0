/*
 * Page defined by XAML; BaseContentPage drives its view model's appear and disappear calls.
 */
namespace MasterLink.Views.Flyouts;

public partial class DevicesPage : BaseContentPage
{
    public DevicesPage()
    {
        InitializeComponent();
    }
}
