/*
 * Drives the build page end to end through TestApp. Rows are tapped by building them from the
 * page's own item template, names are typed into the prompts a command opens, and confirmations
 * are answered with RightButton. The first test builds a tree, sends it to an instrument folder,
 * reads it back, shares it and formats the instrument. The second opens a tree file, prunes it,
 * shares it and checks the messages shown when there is no data or no instrument. State is checked
 * through the view model, the storage manager or the files on disk.
 */
using MasterLink.ApplicationResources;
using MasterLink.Controls.Items;
using MasterLink.Entities.Models;
using MasterLink.Interfaces;
using MasterLink.ViewModels.Flyouts;
using MasterLink.Views.Flyouts;
using RGPopup.Maui.Services;

namespace MasterLink.Tests;

public class BuildTests
{
    /// <summary>
    /// Taps the row the page builds for the node, as a user taps it in the tree.
    /// </summary>
    internal static Task Tap(TestApp app, RootNodeListItem node) => app.Ui(() =>
    {
        // The row is built from the page's own template selector, so the tap goes through the same
        // cell and command that the tree shows for this node.
        var selector = (DataTemplateSelector)app.Detail.Resources["ItemTemplateSelector"];
        var row = (View)selector.SelectTemplate(node, null).CreateContent();
        row.BindingContext = node;
        // Single requires exactly one NodeItem in the built row, whether the template's root is
        // the cell itself or contains it.
        var cell = row as NodeItem ?? row.GetVisualTreeDescendants().OfType<NodeItem>().Single();
        cell.OpenDetailsCommand.Execute(node);
        return true;
    });

    /// <summary>
    /// Single throws when no row, or more than one row, has the name, so a test fails at the lookup
    /// rather than tapping the wrong row.
    /// </summary>
    internal static RootNodeListItem Row(BuildViewModel build, string name) => build.RootNodeItemsList.Single(i => i.Name == name);

    private static async Task Add(TestApp app, Func<Task> command, params string[] names)
    {
        // The command is started without being awaited, and it is awaited only after every name is
        // typed, because it is still waiting on the prompts those names answer; each name answers
        // one prompt, in order.
        var adding = command();
        foreach (var name in names)
        {
            await app.Type(name);
        }

        await adding;
    }

    [Fact]
    public async Task A_tree_built_on_the_page_is_sent_to_the_instrument_and_got_back()
    {
        // The instrument starts with a leftover file under /Old; the memory check after the first
        // send lists only the sent tree.
        var device = TestApp.Instrument(("/Old/left_", "left over"));
        var app = TestApp.Start(device: device);
        await DevicesTests.Pair(app);
        var build = await app.Choose<BuildViewModel>(typeof(BuildPage));

        await Tap(app, Row(build, AppResources.Root));
        await Add(app, () => app.Ui(() => build.AddFolderCommand.ExecuteAsync(null)), "Plant");
        await Tap(app, Row(build, "Plant"));
        Assert.Equal("/Plant", build.CurrentPath);
        await Add(app, () => app.Ui(() => build.AddFileCommand.ExecuteAsync(null)), "valve");
        // Four names are typed for one folder: the empty name, Bad*Name and Valve (which matches
        // the existing valve apart from case) are each refused and asked for again, and only pump
        // is added, as the next assertion shows.
        await Add(app, () => app.Ui(() => build.AddFolderCommand.ExecuteAsync(null)), "", "Bad*Name", "Valve", "pump");
        Assert.Equal(new[] { AppResources.TwoDots, "valve", "pump" }, build.RootNodeItemsList.Select(i => i.Name));
        await Tap(app, Row(build, AppResources.TwoDots));
        Assert.Equal("/", build.CurrentPath);

        var sending = app.Ui(() => build.SendDataCommand.ExecuteAsync(null));
        await app.Answer("RightButton");
        await sending;
        await TestApp.WaitFor(() => build.ToastMessage == AppResources.DataSentSuccessfully && !build.IsLoading);
        var memory = Path.Combine(device, "memory");
        // On the instrument a file gets a trailing underscore (valve becomes valve_) and a folder
        // does not.
        Assert.Equal(new[] { "Plant", "Plant/pump", "Plant/valve_" },
            Directory.EnumerateFileSystemEntries(memory, "*", SearchOption.AllDirectories).Select(e => Path.GetRelativePath(memory, e)).Order());
        Assert.True(File.Exists(Path.Combine(memory, "Plant", "valve_")));

        // Sent again without a format, every item is answered as existing, and the send ends.
        var storage = app.Host.Services.GetRequiredService<IStorageManager>();
        var manager = app.Host.Services.GetRequiredService<IDeviceManager>();
        var sent = new TaskCompletionSource<bool>();
        manager.DataToDeviceSent += (_, response) => sent.TrySetResult(response.IsSuccess);
        // This sends straight through the device manager, without the page's confirmation or
        // format; the 15-second limit makes a send that never ends fail the test instead of
        // hanging it.
        await app.Ui(() => manager.SendDataToDeviceAsync(storage.GetAllNodeItems().Where(n => n.Path != "/").ToList()));
        Assert.True(await sent.Task.WaitAsync(TimeSpan.FromSeconds(15)));

        var clearing = app.Ui(() => build.ClearNodeCommand.ExecuteAsync(null));
        await app.Answer("RightButton");
        await clearing;
        Assert.Empty(storage.GetAllNodeItems());
        var getting = app.Ui(() => build.GetDataCommand.ExecuteAsync(null));
        await app.Answer("RightButton");
        await getting;
        await TestApp.WaitFor(() => build.ToastMessage == AppResources.DataReceivedSuccessfully);
        // The tree read back again holds the root, and the file keeps its underscore in the stored
        // path, /Plant/valve_.
        Assert.Equal(new[] { "/", "/Plant", "/Plant/pump", "/Plant/valve_" }, storage.GetAllNodeItems().Select(n => n.Path).Order());
        await Tap(app, Row(build, AppResources.Root));
        Assert.Equal(new[] { AppResources.TwoDots, "Plant" }, build.RootNodeItemsList.Select(i => i.Name));

        await app.Ui(() => build.ShareFileCommand.ExecuteAsync(null));
        // Shares are written under Shared in the data folder, one path per CRLF-ended line.
        Assert.Contains("/Plant/valve_\r\n", File.ReadAllText(Path.Combine(app.DataFolder, "Shared", AppResources.NodeItems)));

        // A send whose format fails with the radio off leaves a later format a format only.
        Environment.SetEnvironmentVariable("MASTERLINK_DEVICE", null);
        sending = app.Ui(() => build.SendDataCommand.ExecuteAsync(null));
        await app.Answer("RightButton");
        await sending;
        await TestApp.WaitFor(() => build.ToastMessage == AppResources.BluetoothIsOff && !build.IsLoading);
        Environment.SetEnvironmentVariable("MASTERLINK_DEVICE", device);
        var formatting = app.Ui(() => build.ClearDataCommand.ExecuteAsync(null));
        await app.Answer("RightButton");
        await formatting;
        await TestApp.WaitFor(() => build.ToastMessage == AppResources.DeviceFormatSuccessfully && !build.IsLoading);
        // The pause lets any late write reach the memory folder before it is checked, so the check
        // does not pass merely by coming early.
        await Task.Delay(1500);
        Assert.Empty(Directory.EnumerateFileSystemEntries(memory));
    }

    [Fact]
    public async Task A_tree_file_is_opened_pruned_and_shared_and_nothing_goes_to_an_absent_instrument()
    {
        var folder = Directory.CreateTempSubdirectory("masterlink-files-").FullName;
        var tree = Path.Combine(folder, "tree.txt");
        // The tree file lists one path per CRLF line, ends with the --End-- line and has no line
        // for the root.
        File.WriteAllText(tree, "/Plant\r\n/Plant/valve_\r\n/Plant/pump\r\n--End-- \r\n");
        var app = TestApp.Start(pick: tree);
        var build = await app.Choose<BuildViewModel>(typeof(BuildPage));

        await app.Ui(() => build.ShareFileCommand.ExecuteAsync(null));
        // Before a file is opened there is nothing to share, and with no device given to Start the
        // send stops at CanNotFindDevice.
        Assert.Equal(AppResources.NoAnyDataToShare, build.ToastMessage);
        await app.Ui(() => build.SendDataCommand.ExecuteAsync(null));
        Assert.Equal(AppResources.CanNotFindDevice, build.ToastMessage);

        var opening = app.Ui(() => build.OpenFileCommand.ExecuteAsync(null));
        await app.Answer("RightButton");
        await opening;
        await TestApp.WaitFor(() => build.ToastMessage == AppResources.FileLoadedSuccessfully);
        await Tap(app, Row(build, AppResources.Root));
        await Tap(app, Row(build, "Plant"));
        // Rows show names without the trailing underscore, in the file's order: valve before pump.
        Assert.Equal(new[] { AppResources.TwoDots, "valve", "pump" }, build.RootNodeItemsList.Select(i => i.Name));

        var removing = app.Ui(() => build.RemoveNodeCommand.ExecuteAsync(Row(build, "valve")));
        await app.Answer("RightButton");
        await removing;
        // The removal finishes after the confirmation, so the test waits for the list to drop to
        // two rows: the parent link and pump.
        await TestApp.WaitFor(() => build.RootNodeItemsList.Count == 2);
        // The root / is in storage although the file had no line for it.
        Assert.Equal(new[] { "/", "/Plant", "/Plant/pump" },
            app.Host.Services.GetRequiredService<IStorageManager>().GetAllNodeItems().Select(n => n.Path).Order());

        await app.Ui(() => build.ShareFileCommand.ExecuteAsync(null));
        // The share keeps the opened file's name, tree.txt, and its text matches that file as it
        // now stands on disk.
        Assert.Equal(File.ReadAllText(tree), File.ReadAllText(Path.Combine(app.DataFolder, "Shared", "tree.txt")));

        // Cleared, the tree is no longer the opened file: the page is at its root, and a new tree
        // is shared as itself.
        var clearing = app.Ui(() => build.ClearNodeCommand.ExecuteAsync(null));
        await app.Answer("RightButton");
        await clearing;
        Assert.False(build.IsActionButtonVisible);
        await Tap(app, Row(build, AppResources.Root));
        await Add(app, () => app.Ui(() => build.AddFolderCommand.ExecuteAsync(null)), "Yard");
        await app.Ui(() => build.ShareFileCommand.ExecuteAsync(null));
        // With no opened file, the share is named after AppResources.NodeItems: the single folder
        // Yard gives /Yard, then the end line, each ending in CRLF.
        Assert.Equal("/Yard\r\n--End-- \r\n", File.ReadAllText(Path.Combine(app.DataFolder, "Shared", AppResources.NodeItems)));

        var blank = Path.Combine(folder, "blank.txt");
        File.WriteAllText(blank, " ");
        // This points the next pick at a file holding only a space, which the page reports as
        // damaged.
        Environment.SetEnvironmentVariable("MASTERLINK_PICK", blank);
        opening = app.Ui(() => build.OpenFileCommand.ExecuteAsync(null));
        await app.Answer("RightButton");
        await opening;
        await TestApp.WaitFor(() => build.ToastMessage == AppResources.FileDamaged);
    }
}
