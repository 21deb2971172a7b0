// Stand-in for the Plugin.BLE package: the types DeviceManager uses, with only the members it
// calls. The radio and the one instrument behind them are in Instrument.cs.
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new BluetoothLE();
    }
}

namespace Plugin.BLE.Abstractions
{
    /// <summary>
    /// Empty here, where Plugin.BLE's parameters carry connection options such as auto-connect.
    /// </summary>
    public struct ConnectParameters
    {
    }

    public enum DeviceState
    {
        Disconnected,
        Connecting,
        Connected,
        Limited
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public enum BluetoothState
    {
        Unknown,
        Unavailable,
        Unauthorized,
        TurningOn,
        On,
        TurningOff,
        Off
    }

    public enum ScanMode
    {
        Passive,
        LowPower,
        Balanced,
        LowLatency
    }

    public interface IBluetoothLE
    {
        BluetoothState State { get; }

        IAdapter Adapter { get; }
    }

    public interface IAdapter
    {
        ScanMode ScanMode { get; set; }

        bool IsScanning { get; }

        event EventHandler<DeviceEventArgs> DeviceDiscovered;

        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

        Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default);

        Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default);
    }

    public interface IDevice
    {
        Guid Id { get; }

        string Name { get; }

        DeviceState State { get; }

        Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default);
    }

    public interface IService
    {
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }

    public interface ICharacteristic
    {
        byte[] Value { get; }

        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        Task<(byte[] data, int resultCode)> ReadAsync(CancellationToken cancellationToken = default);

        Task<int> WriteAsync(byte[] data, CancellationToken cancellationToken = default);

        Task StartUpdatesAsync(CancellationToken cancellationToken = default);
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }

    public class DeviceErrorEventArgs : DeviceEventArgs
    {
    }

    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public CharacteristicUpdatedEventArgs(ICharacteristic characteristic) => Characteristic = characteristic;

        public ICharacteristic Characteristic { get; }
    }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    public class DeviceConnectionException : Exception
    {
        /// <summary>
        /// The device id and name are dropped here, where Plugin.BLE keeps them in the exception's
        /// DeviceId and DeviceName.
        /// </summary>
        public DeviceConnectionException(Guid deviceId, string deviceName, string message) : base(message)
        {
        }
    }
}
