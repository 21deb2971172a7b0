using System;
using Microsoft.Maui;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace MasterLink.WinUI;

/// <summary>
/// Provides application-specific behavior to supplement the default Application class.
/// </summary>
#pragma warning disable CA1724 // Type names should not match namespaces
public partial class App : MauiWinUIApplication
{
	/// <summary>
	/// Initializes the singleton application object. This is the first line of authored code
	/// executed, and as such is the logical equivalent of main() or WinMain().
	/// </summary>
	public App()
	{
		// Loads the XAML markup for this class; it has to run before the MAUI app is created so
		// WinUI resources exist.
		this.InitializeComponent();
	}

	/// <summary>
	/// WinUI hosts the cross-platform app by building it through the shared MauiProgram entry
	/// point.
	/// </summary>
	protected override Microsoft.Maui.Hosting.MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
#pragma warning restore CA1724 // Type names should not match namespaces
