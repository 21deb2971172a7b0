/*
 * Page built from its XAML; BaseContentPage runs its view model's lifecycle.
 */
namespace MasterLink.Views;

public partial class AddCustomerPage : BaseContentPage
{
    public AddCustomerPage()
    {
        InitializeComponent();
    }
}
