namespace MasterLink.Views.Flyouts;

/// <summary>
/// The menu: one row a page, the selected one marked; choosing a row shows its page.
/// </summary>
public partial class FlyoutMenuPage : BaseContentPage
{
    public FlyoutMenuPage()
    {
        InitializeComponent();
    }
}
