/*
 * Page from its XAML; its view model gets lifecycle calls from BaseContentPage.
 */
namespace MasterLink.Views;

public partial class PersonDetailsPage : BaseContentPage
{
    public PersonDetailsPage()
    {
        InitializeComponent();
    }
}
