using MasterLink.Host;
using MasterLink.ViewModels.Flyouts;
using RGPopup.Maui.Services;

// MAUI's Application.Current is one per process: the tests start the app one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MasterLink.Tests;

/// <summary>
/// The app started as stubs/Host starts it, in a data folder of its own, with the instrument
/// folder and the picked file the test names; and what a user does on its window.
/// </summary>
internal sealed class TestApp
{
    private TestApp(string dataFolder)
    {
        DataFolder = dataFolder;
        Host = MasterLinkHost.Start();
    }

    public MasterLinkHost Host { get; }

    public string DataFolder { get; }

    public FlyoutPage Flyout => (FlyoutPage)Host.Window.Page!.Navigation.NavigationStack[0];

    public Page Detail => ((NavigationPage)Flyout.Detail).CurrentPage;

    public Page Modal => Host.Window.Page!.Navigation.ModalStack.LastOrDefault();

    public static TestApp Start(string dataFolder = null, string device = null, string pick = null)
    {
        dataFolder ??= Directory.CreateTempSubdirectory("masterlink-data-").FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataFolder);
        Environment.SetEnvironmentVariable("MASTERLINK_DEVICE", device);
        Environment.SetEnvironmentVariable("MASTERLINK_PICK", pick);
        return new TestApp(dataFolder);
    }

    /// <summary>
    /// An instrument folder with the given files in its memory (a path ending with "_" is a file).
    /// </summary>
    public static string Instrument(params (string Path, string Text)[] memory)
    {
        var folder = Directory.CreateTempSubdirectory("masterlink-device-").FullName;
        Directory.CreateDirectory(Path.Combine(folder, "memory"));
        foreach (var (path, text) in memory)
        {
            var file = Path.Combine(folder, "memory", path.Trim('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            File.WriteAllText(file, text);
        }

        return folder;
    }

    public Task Ui(Func<Task> action) => Host.Dispatcher.DispatchAsync(action);

    public Task<T> Ui<T>(Func<T> function) => Host.Dispatcher.DispatchAsync(function);

    public static async Task WaitFor(Func<bool> condition, int milliseconds = 15000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end)
            {
                throw new TimeoutException("The app did not get there in time");
            }

            await Task.Delay(20);
        }
    }

    /// <summary>
    /// Chooses the menu item of the page through the menu's row, and gives the page's view model.
    /// </summary>
    public async Task<T> Choose<T>(Type pageType)
    {
        await Ui(() =>
        {
            var row = ((ContentPage)Flyout.Flyout).Content.GetVisualTreeDescendants().OfType<Grid>()
                .Single(g => ((Models.MenuItem)g.BindingContext).TargetType == pageType);
            var tap = (TapGestureRecognizer)row.GestureRecognizers[0];
            tap.Command.Execute(tap.CommandParameter);
            return true;
        });
        return (T)Detail.BindingContext;
    }

    /// <summary>
    /// Waits for a popup and clicks its button of that name.
    /// </summary>
    public async Task Answer(string buttonName)
    {
        await WaitFor(() => PopupNavigation.Instance.PopupStack.Count > 0);
        await Ui(() =>
        {
            PopupNavigation.Instance.PopupStack[^1].Content.FindByName<Button>(buttonName).SendClicked();
            return true;
        });
        await WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0);
    }

    /// <summary>
    /// Waits for the input popup, types the text and clicks its button; a refused text leaves it
    /// open.
    /// </summary>
    public async Task Type(string text)
    {
        await WaitFor(() => PopupNavigation.Instance.PopupStack.Count > 0);
        await Ui(() =>
        {
            var popup = PopupNavigation.Instance.PopupStack[^1].Content;
            popup.FindByName<InputKit.Shared.Controls.AdvancedEntry>("Input").Text = text;
            popup.FindByName<Button>("ActionButton").SendClicked();
            return true;
        });
    }

    public string Saved(string name) => Path.Combine(DataFolder, "Saved", name);
}
