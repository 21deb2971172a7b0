namespace MasterLink.Controls
{
    /// <summary>
    /// The header of a page: the selected user, when there is one, and the paired device.
    /// </summary>
    public partial class HeaderView : ContentView
    {
        public HeaderView()
        {
            InitializeComponent();
        }
    }
}
