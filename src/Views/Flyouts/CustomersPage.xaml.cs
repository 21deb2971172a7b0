/*
 * Menu page from its XAML; its view model gets BaseContentPage's lifecycle calls.
 */
namespace MasterLink.Views.Flyouts;

public partial class CustomersPage : BaseContentPage
{
    public CustomersPage()
    {
        InitializeComponent();
    }
}
