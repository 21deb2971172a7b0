using MasterLink.ViewModels.Flyouts;

namespace MasterLink.Views.Flyouts;

public partial class SettingsPage : BaseContentPage
{
    public SettingsPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The picker also clears its selection when its languages are replaced; only a language
    /// chosen is applied.
    /// </summary>
    private void LanguagePicker_OnSelectedIndexChanged(object sender, EventArgs e)
    {
        if (BindingContext is SettingsViewModel viewModel && viewModel.SelectedLanguage != null)
        {
            viewModel.ChooseLanguage();
        }
    }
}
