// Stand-in for MAUI's Windows (WinUI) host: it runs the UI thread, supplies the platform services
// that MAUI's platform-free libraries leave unimplemented, builds the app through
// MauiProgram.CreateMauiApp, creates its window through IApplication.CreateWindow and gives the
// window's page a handler that carries the MauiContext, as the WinUI layer does on Windows.
using System.Collections.Concurrent;
using MasterLink.ViewModels.Flyouts;
using Microsoft.Maui.Handlers;
using RGPopup.Maui.Services;

namespace MasterLink.Host;

public sealed class MasterLinkHost
{
    private static readonly UiDispatcher UiThread = new();

    private MasterLinkHost()
    {
        var mauiApp = MauiProgram.CreateMauiApp();
        Services = mauiApp.Services;
        var app = (Application)Services.GetRequiredService<IApplication>();
        Application.Current = app;
        Window = (Window)((IApplication)app).CreateWindow(null);
        Window.Page!.Handler = new PageHandler(new MauiContext(Services));
        ((IWindow)Window).Created();
        ((IWindow)Window).Activated();
    }

    public IDispatcher Dispatcher => UiThread;

    public IServiceProvider Services { get; }

    public Window Window { get; }

    /// <summary>
    /// Starts the app on the UI thread, with the data folder (LocalApplicationData) made first.
    /// </summary>
    public static MasterLinkHost Start()
    {
        Directory.CreateDirectory(Platform.DataFolder);
        DispatcherProvider.SetCurrent(UiThread);
        Platform.Install();
        return UiThread.DispatchAsync(() => new MasterLinkHost()).GetAwaiter().GetResult();
    }

    /// <summary>
    /// What the window shows: its page chain, the menu with the selected item, the detail page,
    /// and any modal page or popup over them. Call it on the UI thread.
    /// </summary>
    public string Describe()
    {
        var navigation = Window.Page!.Navigation;
        var lines = new List<string> { "Window: " + string.Join(" > ", navigation.NavigationStack.Select(p => p.GetType().Name).Prepend(Window.Page.GetType().Name)) };
        if (navigation.NavigationStack.LastOrDefault() is FlyoutPage flyoutPage)
        {
            var menu = (FlyoutMenuViewModel)flyoutPage.Flyout.BindingContext;
            lines.Add("Flyout: " + flyoutPage.Flyout.GetType().Name + (flyoutPage.IsPresented ? " (open)" : string.Empty));
            lines.Add("Menu: " + string.Join(" | ", menu.MenuItems.Select(i => i.IsSelected ? $"[{i.Title}]" : i.Title)));
            var detail = flyoutPage.Detail is NavigationPage detailNavigation ? detailNavigation.CurrentPage : flyoutPage.Detail;
            lines.Add("Detail: " + detail.GetType().Name);
        }

        lines.AddRange(navigation.ModalStack.Select(p => "Modal: " + p.GetType().Name));
        lines.AddRange(PopupNavigation.Instance.PopupStack.Select(p => "Popup: " + p.Content?.GetType().Name));
        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// The window's page handler: it carries the MauiContext and completes the navigation the page
    /// asks for, as the platform's navigation view does.
    /// </summary>
    private sealed class PageHandler : ViewHandler<IView, object>
    {
        public PageHandler(IMauiContext mauiContext)
            : base(new PropertyMapper<IView>(), new CommandMapper<IView, PageHandler>
            {
                [nameof(IStackNavigation.RequestNavigation)] = (_, view, request) =>
                    ((IStackNavigation)view).NavigationFinished(((NavigationRequest)request!).NavigationStack)
            })
        {
            SetMauiContext(mauiContext);
        }

        protected override object CreatePlatformView() => new();
    }

    /// <summary>
    /// The UI thread: runs what is dispatched to it one at a time, and what awaits on it comes back
    /// to it. An exception nothing caught is written out, as the app's unhandled exception hook does.
    /// </summary>
    private sealed class UiDispatcher : SynchronizationContext, IDispatcher, IDispatcherProvider
    {
        private readonly BlockingCollection<Action> _queue = new();
        private readonly Thread _thread;

        public UiDispatcher()
        {
            _thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var action in _queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception exception)
                    {
                        Console.Error.WriteLine($"Unhandled exception: {exception}");
                    }
                }
            }) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        public bool IsDispatchRequired => Thread.CurrentThread != _thread;

        public bool Dispatch(Action action)
        {
            _queue.Add(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Dispatch(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();

        public IDispatcher GetForCurrentThread() => this;

        public override void Post(SendOrPostCallback callback, object state) => Dispatch(() => callback(state));
    }
}
