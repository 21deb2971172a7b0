/*
 * Puts a two-line log file into a temporary instrument folder and shows that reading it before
 * pairing only reports the device as not found. It then pairs, reads, shares and clears the log,
 * checking the shown text, the data state and the files in the app's data folder.
 */
using MasterLink.ApplicationResources;
using MasterLink.Enums;
using MasterLink.ViewModels.Flyouts;
using MasterLink.Views.Flyouts;

namespace MasterLink.Tests;

public class LoggerDataTests
{
    [Fact]
    public async Task The_log_is_read_from_the_instrument_shared_and_cleared()
    {
        const string log = "2026-12-01 10:00 P=1.2 bar\r\n2026-12-01 10:05 P=1.3 bar\r\n";
        var device = TestApp.Instrument();
        File.WriteAllText(Path.Combine(device, "log.txt"), log);
        var app = TestApp.Start(device: device);
        var logger = await app.Choose<LoggerDataViewModel>(typeof(LoggerDataPage));
        await app.Ui(() => logger.GetDataCommand.ExecuteAsync(null));
        Assert.Equal(AppResources.CanNotFindDevice, logger.ToastMessage);
        await app.Choose<DevicesViewModel>(typeof(DevicesPage));
        await DevicesTests.Pair(app);
        logger = await app.Choose<LoggerDataViewModel>(typeof(LoggerDataPage));

        await app.Ui(() => logger.GetDataCommand.ExecuteAsync(null));
        await TestApp.WaitFor(() => logger.ToastMessage == AppResources.LogReceivedSuccessfully);
        // The file's trailing CRLF is not part of the shown log, so the comparison uses the
        // trimmed text.
        Assert.Equal(log.Trim(), logger.Log);
        Assert.Equal(DataState.Idle, logger.DataState);

        await app.Ui(() => logger.ShareFileCommand.ExecuteAsync(null));
        // The first share is awaited with no popup answered. The second waits on a popup,
        // confirmed with RightButton, and leaves the log as a file under Shared.
        var sharing = app.Ui(() => logger.ShareFileCommand.ExecuteAsync(null));
        await app.Answer("RightButton");
        await sharing;
        Assert.Equal(log.Trim(), File.ReadAllText(Path.Combine(app.DataFolder, "Shared", AppResources.Log)));

        var clearing = app.Ui(() => logger.ClearCommand.ExecuteAsync(null));
        await app.Answer("RightButton");
        await clearing;
        Assert.Equal(string.Empty, logger.Log);
        Assert.Equal(DataState.Empty, logger.DataState);
        Assert.False(File.Exists(Path.Combine(app.DataFolder, AppResources.Log)));
    }
}
