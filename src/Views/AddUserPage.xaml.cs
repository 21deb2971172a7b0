/*
 * Page defined by its XAML; BaseContentPage calls the view model's appearing methods.
 */
namespace MasterLink.Views;

public partial class AddUserPage : BaseContentPage
{
    public AddUserPage()
    {
        InitializeComponent();
    }
}
