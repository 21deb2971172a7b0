namespace MasterLink.Controls
{
    /// <summary>
    /// The desktop toast: shows the page's ToastMessage while IsToastMessageShowed is set.
    /// </summary>
    public partial class ToastControl : ContentView
    {
        public ToastControl()
        {
            InitializeComponent();
        }
    }
}
