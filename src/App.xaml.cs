using Burkus.Mvvm.Maui;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MasterLink.ApplicationResources;
using MasterLink.ViewModels;
using MasterLink.Views.Flyouts;


namespace MasterLink
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // The handler reads the exception but neither logs it nor calls SetObserved.
            TaskScheduler.UnobservedTaskException += (sender, args) =>
            {
                var ex = args.Exception;
            };

#if WINDOWS
            // Applies to every Picker in the app; the mapper is static, so it must be added before
            // any Picker handler is created.
            Microsoft.Maui.Handlers.PickerHandler.Mapper.AppendToMapping("Picker",
                (handler, view) =>
                {
                    var platformPicker = handler.PlatformView;

                    // Border removal needs both the brush and the thickness cleared, since the
                    // default template still draws a thickness with a brush.
                    platformPicker.BorderBrush = null;

                    platformPicker.BorderThickness = new Microsoft.UI.Xaml.Thickness(0);
                });
#endif
        }

        protected override Window CreateWindow(IActivationState? activationState)
        {
            // MainPage is set before the start callback runs, because the callback's navigation
            // pushes onto this NavigationPage.
            Application.Current.MainPage = new NavigationPage();

            var burkusMvvmBuilder = ServiceResolver.Resolve<IBurkusMvvmBuilder>();
            var navigationService = ServiceResolver.Resolve<INavigationService>();
            var serviceProvider = ServiceResolver.GetServiceProvider();
            // Runs the OnStart delegate registered in MauiProgram; if none was registered, no
            // first page is pushed.
            burkusMvvmBuilder.onStartFunc?.Invoke(navigationService, serviceProvider);

            return base.CreateWindow(activationState);
        }       
    }

    public static class MauiExceptions
    {
        /// <summary>
        /// Overwritten on every first-chance exception, including caught ones, so it holds only the
        /// most recent throw.
        /// </summary>
        private static Exception? _lastFirstChanceException;

        public static event UnhandledExceptionEventHandler? UnhandledException;

        /// <summary>
        /// The static constructor attaches the hooks once, on first access to this class;
        /// Microsoft.UI.Xaml.Application.Current must already exist then.
        /// </summary>
        static MauiExceptions()
        {
            // Handle .NET exceptions
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                UnhandledException?.Invoke(sender, args);
            };

            AppDomain.CurrentDomain.FirstChanceException += (_, args) =>
            {
                _lastFirstChanceException = args.Exception;
            };

#if WINDOWS
            // Handler Xaml exceptions
            Microsoft.UI.Xaml.Application.Current.UnhandledException += (sender, args) =>
            {
                var ex = args.Exception;

                // Popup and other normal cases that always use NullReference exceptions will not have StackTrace
                // In this case, get the more precise exception
                if (ex.StackTrace is null)
                {
                    ex = _lastFirstChanceException;
                }

                UnhandledException?.Invoke(sender, new UnhandledExceptionEventArgs(ex!, true));
            };
#endif
        }
    }
}
