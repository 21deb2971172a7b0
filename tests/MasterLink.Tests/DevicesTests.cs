/*
 * Tests for the Devices page drive the app through TestApp. Each test starts a host with its own
 * data folder and, where it needs one, an instrument folder passed through MASTERLINK_DEVICE. It
 * then runs scan and pair commands on the UI thread and polls view-model state until that state
 * settles. Pair and Scan are shared helpers, and Scan runs up to three scans until exactly one
 * instrument is listed. The last test also takes the instrument away by deleting its folder and
 * brings it back by recreating it.
 */
using MasterLink.ApplicationResources;
using MasterLink.Entities.Models;
using MasterLink.Enums;
using MasterLink.Interfaces;
using MasterLink.ViewModels.Flyouts;
using MasterLink.Views.Flyouts;

namespace MasterLink.Tests;

public class DevicesTests
{
    /// <summary>
    /// Scans from the Devices page and pairs with the instrument found.
    /// </summary>
    internal static async Task Pair(TestApp app)
    {
        var devices = (DevicesViewModel)app.Detail.BindingContext;
        var instrument = await Scan(app, devices);
        await app.Ui(() => devices.PairDeviceCommand.ExecuteAsync(instrument));
        Assert.True(instrument.IsConnected);
    }

    /// <summary>
    /// Scans once the page has settled after appearing (it waits a second first), again if a slow
    /// machine let the page start over while the scan ran.
    /// </summary>
    private static async Task<EMDevice> Scan(TestApp app, DevicesViewModel devices)
    {
        await Task.Delay(1100);
        // A null list counts as not one, and so does a list of two. The loop runs no scan if
        // exactly one instrument is already listed. Attempts 0, 1 and 2 may scan, and a fourth
        // pass fails the assertion.
        for (var attempt = 0; devices.Devices?.Count != 1; attempt++)
        {
            Assert.True(attempt < 3, "The scan found no instrument");
            await app.Ui(() => devices.ScanCommand.ExecuteAsync(null));
            // The count is checked only after the scan has ended, so a list still filling in is
            // not taken as the result.
            await TestApp.WaitFor(() => !devices.IsScanActivated);
        }

        return devices.Devices[0];
    }

    [Fact]
    public async Task A_stopped_scan_lists_the_instrument_pairing_reads_it_and_the_next_start_pairs_again()
    {
        var app = TestApp.Start(device: TestApp.Instrument());
        var devices = (DevicesViewModel)app.Detail.BindingContext;

        // A second tap stops the scan and keeps what it found.
        await Task.Delay(1100);
        await app.Ui(() => devices.ScanCommand.ExecuteAsync(null));
        await Task.Delay(300);
        await app.Ui(() => devices.ScanCommand.ExecuteAsync(null));
        // One device together with the Idle state shows that the stopped scan kept its result
        // instead of clearing it.
        await TestApp.WaitFor(() => devices.Devices?.Count == 1 && devices.DataState == DataState.Idle);
        var instrument = devices.Devices[0];
        await app.Ui(() => devices.PairDeviceCommand.ExecuteAsync(instrument));

        Assert.True(instrument.IsConnected);
        Assert.StartsWith("Braranix", devices.DeviceName);
        // The version is read from the device manager service that the host built, not from the
        // page.
        Assert.Equal(new Version(3, 6), app.Host.Services.GetRequiredService<IDeviceManager>().Version);
        var customers = await app.Choose<CustomersViewModel>(typeof(CustomersPage));
        Assert.Equal(instrument.Name, customers.DeviceName);

        // TestApp.Start set this variable to the instrument folder. Both restarts reuse it
        // together with the first run's data folder, so they see the same instrument and whatever
        // the first run saved.
        var device = Environment.GetEnvironmentVariable("MASTERLINK_DEVICE");
        var again = TestApp.Start(app.DataFolder, device);
        await TestApp.WaitFor(() => again.Host.Services.GetRequiredService<IDeviceManager>().IsDeviceConnected());
        await TestApp.WaitFor(() => ((DevicesViewModel)again.Detail.BindingContext).DeviceName == instrument.Name);

        // The radio goes off before the pairing at start: its scan fails and the page is free.
        var radioOff = TestApp.Start(app.DataFolder, device);
        // The variable is cleared right after the host is built, before the start-up pairing
        // scans.
        Environment.SetEnvironmentVariable("MASTERLINK_DEVICE", null);
        var offDevices = (DevicesViewModel)radioOff.Detail.BindingContext;
        await TestApp.WaitFor(() => offDevices.ToastMessage == AppResources.BluetoothIsOff && !offDevices.IsLoading);
    }

    [Fact]
    public async Task With_the_radio_off_a_scan_says_so()
    {
        var app = TestApp.Start();
        var devices = (DevicesViewModel)app.Detail.BindingContext;

        await app.Ui(() => devices.ScanCommand.ExecuteAsync(null));

        await TestApp.WaitFor(() => devices.ToastMessage == AppResources.BluetoothIsOff && !devices.IsScanActivated);
        Assert.Equal(DataState.Empty, devices.DataState);
    }

    [Fact]
    public async Task Pairing_again_is_refused_and_a_lost_connection_clears_the_device_on_the_page_shown()
    {
        var folder = TestApp.Instrument();
        var app = TestApp.Start(device: folder);
        // Customers is chosen first, so the Devices page is reached through the menu and not as
        // the start page.
        await app.Choose<CustomersViewModel>(typeof(CustomersPage));
        var devices = await app.Choose<DevicesViewModel>(typeof(DevicesPage));
        await Pair(app);

        // The device from the earlier pairing is still connected, so this second pairing only
        // raises a toast.
        await app.Ui(() => devices.PairDeviceCommand.ExecuteAsync(devices.Devices[0]));
        Assert.Equal(AppResources.AlreadyConnected, devices.ToastMessage);

        // Removing the instrument folder ends the connection while the Devices page is the one
        // shown.
        Directory.Delete(folder, true);
        await TestApp.WaitFor(() => devices.Devices.Count == 0);
        Assert.Equal(AppResources.NoDevicePaired, devices.DeviceName);
        Assert.Equal(DataState.Empty, devices.DataState);

        // Switched on again, the instrument is found by the next scan and paired again.
        Directory.CreateDirectory(folder);
        await app.Ui(() => devices.ScanCommand.ExecuteAsync(null));
        // This passes once the new scan lists exactly one instrument and the page names it as the
        // paired device.
        await TestApp.WaitFor(() => devices.DeviceName == devices.Devices?.SingleOrDefault()?.Name);
    }
}
