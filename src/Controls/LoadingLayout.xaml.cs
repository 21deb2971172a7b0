/*
 * Code-behind for a MAUI content view whose layout comes from compiled XAML.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace MasterLink.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingLayout : ContentView
    {
        public LoadingLayout()
        {
            // Builds the controls declared in the paired XAML; without it the view stays empty.
            InitializeComponent();
        }
    }
}
