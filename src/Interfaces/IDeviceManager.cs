/*
 * Declares the contract for a Bluetooth device link built on Plugin.BLE: scanning, connecting,
 * formatting, reading data, file details and logs, and sending node trees. Most operations return
 * a Response of string, and events with matching Response payloads are declared alongside them for
 * subscribers.
 */
using MasterLink.Entities.Models;
using MasterLink.Entities.Responses;

using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace MasterLink.Interfaces
{
    public interface IDeviceManager
    {
        Version Version { get; set; }
        BluetoothState BluetoothState { get; set; }

        #region delegates

        event EventHandler<DeviceEventArgs> DeviceDiscovered;

        event EventHandler<DeviceErrorEventArgs> DeviceDisconnected;

        event EventHandler<Response<string>> DeviceFormated;

        event EventHandler<Response<string>> DataFromDeviceRecieved;

        event EventHandler<Response<List<string>>> FileDetailsFromDeviceRecieved;

        event EventHandler<Response<string>> DataToDeviceSent;

        event EventHandler<Response<string>> LogsFromDeviceRecieved;

        #endregion



        /// <summary>
        /// Takes a token so the caller can cancel the scan.
        /// </summary>
        Task<Response<string>> ScanningForDevicesAsync(CancellationToken token);

        Task<Response<string>> ConnectToDeviceAsync(IDevice device);

        Task<Response<string>> FormatDeviceAsync();

        Task<Response<string>> GetDataFromDeviceAsync();

        /// <summary>
        /// Returns a plain Task with no Response, unlike the reading operations.
        /// </summary>
        Task SendDataToDeviceAsync(List<RootNodeListItem> items);

        bool IsDeviceConnected();

        /// <summary>
        /// Takes the names of the files whose data is requested.
        /// </summary>
        Task<Response<string>> GetFileDataFromDeviceAsync(List<string> filesList);

        Task<Response<string>> GetLogsFromDeviceAsync();
    }
}
