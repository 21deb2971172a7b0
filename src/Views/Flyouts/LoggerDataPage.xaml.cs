/*
 * Page built from XAML; lifecycle calls reach its view model through BaseContentPage.
 */
namespace MasterLink.Views.Flyouts;

public partial class LoggerDataPage : BaseContentPage
{
    public LoggerDataPage()
    {
        InitializeComponent();
    }
}
