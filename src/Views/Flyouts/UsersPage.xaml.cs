/*
 * Menu page from its XAML; BaseContentPage forwards lifecycle calls to its view model.
 */
namespace MasterLink.Views.Flyouts;

public partial class UsersPage : BaseContentPage
{
    public UsersPage()
    {
        InitializeComponent();
    }
}
