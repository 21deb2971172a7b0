/*
 * Reads a tree of folders and result files from a temporary instrument folder into the
 * measurements page and checks what is built from it: the shown nodes, a PDF report, a JSON export
 * opened again, folder selection for the report, renaming, and downloads that break off. GetData
 * is the shared path: it runs the get-data command, confirms its popup, waits for the expected
 * toast and the end of loading, and checks that no empty toast appeared on the way. Pairing goes
 * through DevicesTests.Pair, and stored nodes are read back through IStorageManager from the app's
 * services.
 */
using System.Text;
using InputKit.Shared.Controls;
using MasterLink.Controls.Items;
using MasterLink.ApplicationResources;
using MasterLink.Entities.Models;
using MasterLink.Interfaces;
using MasterLink.ViewModels.Flyouts;
using MasterLink.Views.Flyouts;

namespace MasterLink.Tests;

public class MeasurementsTests
{
    /// <summary>
    /// Each pair is a memory path and its file text. The pump's Filename line has no "_", yet its
    /// stored path asserted later keeps one, so the node path follows the memory path.
    /// </summary>
    private static readonly (string, string)[] Memory =
    {
        ("/Plant/valve_", "Filename : /Plant/valve_\r\nFunction : Leak\r\nResult : 0.5 mbar\r\n"),
        ("/Plant/pump_", "Filename : /Plant/pump\r\nFunction : Flow\r\nResult : 12 l/min\r\n")
    };

    /// <summary>
    /// The text a PDF page shows, as its content stream writes it.
    /// </summary>
    private static string PageText(string pdf, int page) =>
        Encoding.Latin1.GetString(new iTextSharp.text.pdf.PdfReader(pdf).GetPageContent(page));

    /// <summary>
    /// Gets the tree from the instrument on the page given, or on the page chosen anew; no message
    /// shown on the way is empty.
    /// </summary>
    private static async Task<MeasurementsViewModel> GetData(TestApp app, MeasurementsViewModel measurements = null,
        string message = null)
    {
        measurements ??= await app.Choose<MeasurementsViewModel>(typeof(MeasurementsPage));
        message ??= AppResources.DataReceivedSuccessfully;
        // A toast still showing from an earlier call could be recorded or matched. So the test
        // waits for it to go away and then resets the message to null.
        await TestApp.WaitFor(() => !measurements.IsToastMessageShowed);
        measurements.ToastMessage = null;
        var shown = new List<string>();
        // Each property change made while a toast is showing records its message. The handler
        // stays attached, so each later call on the same view model adds another one.
        measurements.PropertyChanged += (_, _) => { if (measurements.IsToastMessageShowed) shown.Add(measurements.ToastMessage); };
        var getting = app.Ui(() => measurements.GetDataCommand.ExecuteAsync(null));
        // The get-data command waits on a confirmation popup, which is answered here while the
        // command is pending.
        await app.Answer("RightButton");
        await getting;
        // Waiting on both the message and IsLoading means the caller sees the finished tree, not
        // just the toast.
        await TestApp.WaitFor(() => measurements.ToastMessage == message && !measurements.IsLoading);
        Assert.DoesNotContain(shown, string.IsNullOrEmpty);
        return measurements;
    }

    [Fact]
    public async Task The_measured_tree_from_the_instrument_makes_a_report_for_the_customer_and_user()
    {
        var app = TestApp.Start(device: TestApp.Instrument(Memory));
        var storage = app.Host.Services.GetRequiredService<IStorageManager>();
        storage.AddCustomer(new Customer { Company = "Acme", ContactPerson = "Anna Berg" });
        var user = new User { TestPerson = "Tom Test", Company = "Checkers", ContactPerson = "Tina Tester" };
        storage.AddUser(user);
        var users = await app.Choose<UsersViewModel>(typeof(UsersPage));
        await app.Ui(() => users.SelectUserCommand.ExecuteAsync(users.Users[0]));
        await app.Choose<DevicesViewModel>(typeof(DevicesPage));
        await DevicesTests.Pair(app);

        var measurements = await GetData(app);
        // The first row is the up entry. The valve and pump sit inside the folder and show only
        // after tapping into it.
        Assert.Equal(new[] { AppResources.TwoDots, "Plant" }, measurements.RootNodeItemsList.Select(i => i.Name));
        await BuildTests.Tap(app, measurements.RootNodeItemsList[1]);
        var valve = measurements.RootNodeItemsList.Single(i => i.Name == "valve");
        // FunctionName comes from the "Function :" line of the file text, and the node's name
        // drops the trailing "_".
        Assert.Equal("Leak", valve.FunctionName);
        Assert.Contains("Result : 0.5 mbar", valve.FileDetails);
        var row = await app.Ui(() =>
        {
            // The row is built from the page's own template selector, to check that a file node is
            // drawn with its details label.
            var view = (View)((DataTemplateSelector)app.Detail.Resources["ItemTemplateSelector"]).SelectTemplate(valve, null).CreateContent();
            view.BindingContext = valve;
            return view.GetVisualTreeDescendants().OfType<NodeItem>().Single();
        });
        Assert.True(row.IsFileNode);
        Assert.Contains("Result : 0.5 mbar", row.FindByName<Label>("DetailsLabel").Text);

        var page = app.Detail;
        await app.Ui(() =>
        {
            // Index 0 picks the only stored customer, and the single entry on the page holds the
            // report's comment.
            page.FindByName<Picker>("thisPicker").SelectedIndex = 0;
            page.GetVisualTreeDescendants().OfType<AdvancedEntry>().Single().Text = "Yearly check";
            return true;
        });
        Assert.Equal("Anna Berg", measurements.CustomerName);
        Assert.Equal("Yearly check", measurements.Comment);
        await app.Ui(() => measurements.SavePDFCommand.ExecuteAsync(null));

        var report = PageText(app.Saved(AppResources.PdfDocument), 1);
        // Both files' results appear even though only the folder was open. They come with the
        // customer, the selected user and a footer that counts one page.
        foreach (var text in new[] { "0.5 mbar", "12 l/min", "Leak", "Flow", "Acme", "Anna Berg", "Tom Test", "Tina Tester", "Yearly check", "Page 1 of 1" })
        {
            Assert.Contains(text, report);
        }
    }

    [Fact]
    public async Task The_tree_exported_as_json_is_opened_again_with_its_comment()
    {
        var app = TestApp.Start(device: TestApp.Instrument(Memory));
        await DevicesTests.Pair(app);
        var measurements = await GetData(app);
        measurements.Comment = "Spring";
        await app.Ui(() => measurements.ShareFileCommand.ExecuteAsync(null));
        // The JSON export lands under Saved in the data folder, named by the resource.
        var export = app.Saved(AppResources.NodeItemsAsJson);
        Assert.Contains("Result : 12 l/min", File.ReadAllText(export));

        // A fresh data folder with a different instrument, so the nodes asserted below can only
        // come from the picked export file.
        app = TestApp.Start(device: TestApp.Instrument(("/Yard/gate_", "Filename : /Yard/gate_\r\nResult : shut\r\n")), pick: export);
        await DevicesTests.Pair(app);
        measurements = await app.Choose<MeasurementsViewModel>(typeof(MeasurementsPage));
        var opening = app.Ui(() => measurements.OpenFileCommand.ExecuteAsync(null));
        await app.Answer("RightButton");
        await opening;
        await TestApp.WaitFor(() => measurements.ToastMessage == AppResources.FileLoadedSuccessfully);

        Assert.Equal("Spring", measurements.Comment);
        var nodes = app.Host.Services.GetRequiredService<IStorageManager>().GetAllNodeItems();
        // The root, the folder and both files are stored, and the comment is restored as well.
        Assert.Equal(new[] { "/", "/Plant", "/Plant/pump_", "/Plant/valve_" }, nodes.Select(n => n.Path).Order());
        Assert.Contains("Result : 0.5 mbar", nodes.Single(n => n.Path == "/Plant/valve_").FileDetails);

        // Read again with new details, the stored file takes them.
        var storage = app.Host.Services.GetRequiredService<IStorageManager>();
        // The paths are given as CRLF-separated text under the settings' root id, with one details
        // text. The valve node that already exists takes the new function.
        storage.CreateTreeFromFile("/Plant\r\n/Plant/valve_\r\n", app.Host.Services.GetRequiredService<ISettingsService>().RootId,
            new() { "Filename : /Plant/valve_\r\nFunction : Seal\r\n" });
        Assert.Equal("Seal", storage.GetItemByPath("/Plant/valve_").FunctionName);

        // The tree got from the instrument afterwards is shared as itself, not as the opened file.
        await GetData(app, measurements);
        await app.Ui(() => measurements.ShareFileCommand.ExecuteAsync(null));
        var shared = File.ReadAllText(app.Saved(AppResources.NodeItemsAsJson));
        Assert.Contains("/Yard/gate_", shared);
        Assert.DoesNotContain("/Plant", shared);
    }

    [Fact]
    public async Task The_report_takes_the_selected_folders_and_refuses_an_empty_choice()
    {
        // The fan's Filename line is empty after the colon, yet the download is still expected to
        // succeed.
        var app = TestApp.Start(device: TestApp.Instrument(Memory[0], ("/Plant2/gate_", "Filename : /Plant2/gate_\r\nResult : shut\r\n"),
            ("/Plant2/fan_", "Filename :\r\nResult : off\r\n")));
        var measurements = await app.Choose<MeasurementsViewModel>(typeof(MeasurementsPage));
        await app.Ui(() => measurements.SavePDFCommand.ExecuteAsync(null));
        // Saving a report before any data is read only shows a message.
        Assert.Equal(AppResources.NoAnyDataPDF, measurements.ToastMessage);
        app.Host.Services.GetRequiredService<IStorageManager>().AddUser(new User { ContactPerson = "Tina Tester" });
        var users = await app.Choose<UsersViewModel>(typeof(UsersPage));
        await app.Ui(() => users.SelectUserCommand.ExecuteAsync(users.Users[0]));

        await app.Choose<DevicesViewModel>(typeof(DevicesPage));
        await DevicesTests.Pair(app);
        measurements = await GetData(app);
        await app.Ui(() => measurements.SelectCommand.ExecuteAsync(null));
        // Select mode shows a selection box on every folder row.
        Assert.All(measurements.RootNodeItemsList.Where(i => i.IsFolder), i => Assert.True(i.IsSelectionVisible));
        await app.Ui(() => measurements.SavePDFCommand.ExecuteAsync(null));
        Assert.Equal(AppResources.NoAnySelectedDataPDF, measurements.ToastMessage);

        measurements.RootNodeItemsList.Single(i => i.Name == "Plant").IsSelected = true;
        await app.Ui(() => measurements.SavePDFCommand.ExecuteAsync(null));
        var report = PageText(app.Saved(AppResources.PdfDocument), 1);
        Assert.Contains("0.5 mbar", report);
        Assert.Contains("Tina Tester", report);
        // Only the selected folder goes into the report, so the gate's result from the second
        // folder is left out.
        Assert.DoesNotContain("shut", report);

        var plant = measurements.RootNodeItemsList.Single(i => i.Name == "Plant");
        var renaming = app.Ui(() => measurements.RenameNodeCommand.ExecuteAsync(plant));
        // The rename command waits for the input popup. The new name is stored on the node, whose
        // path stays /Plant.
        await app.Type("Hall");
        await renaming;
        Assert.Equal("Hall", app.Host.Services.GetRequiredService<IStorageManager>().GetItemByPath("/Plant").Name);
    }

    [Fact]
    public async Task A_download_the_instrument_breaks_off_ends_and_the_next_one_works()
    {
        var device = TestApp.Instrument(Memory);
        var app = TestApp.Start(device: device);
        await DevicesTests.Pair(app);
        // onList runs on each DataFromDeviceRecieved event, which lets the test change the
        // instrument in the middle of a download.
        Action onList = null;
        app.Host.Services.GetRequiredService<IDeviceManager>().DataFromDeviceRecieved += (_, _) => onList?.Invoke();
        var measurements = await app.Choose<MeasurementsViewModel>(typeof(MeasurementsPage));

        // The radio goes off before the tree is asked for, then before its files are.
        Environment.SetEnvironmentVariable("MASTERLINK_DEVICE", null);
        await GetData(app, measurements, AppResources.BluetoothIsOff);
        Environment.SetEnvironmentVariable("MASTERLINK_DEVICE", device);
        // Unsetting the variable once the first data arrives cuts off the reads of the files.
        onList = () => Environment.SetEnvironmentVariable("MASTERLINK_DEVICE", null);
        await GetData(app, measurements, AppResources.SomethingWrong);
        Environment.SetEnvironmentVariable("MASTERLINK_DEVICE", device);

        // The second file goes from the instrument while the first is read.
        onList = () => File.Delete(Path.Combine(device, "memory", "Plant", "valve_"));
        await GetData(app, measurements, AppResources.SomethingWrong);
        onList = null;
        await GetData(app, measurements);
        // After a clean download, the deleted valve is no longer stored.
        Assert.Equal(new[] { "/", "/Plant", "/Plant/pump_" },
            app.Host.Services.GetRequiredService<IStorageManager>().GetAllNodeItems().Select(n => n.Path).Order());

        File.Delete(Path.Combine(device, "memory", "Plant", "pump_"));
        // With no files left the folder still shows, but the app reports that it has no files.
        await GetData(app, measurements, AppResources.NodeHasNotAnyFiles);
        Assert.Equal(new[] { AppResources.TwoDots, "Plant" }, measurements.RootNodeItemsList.Select(i => i.Name));
    }
}
