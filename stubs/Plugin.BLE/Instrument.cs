// Stand-in for the Bluetooth radio and one instrument (DESIGN.md, "The instrument stand-in"). With
// MASTERLINK_DEVICE naming a folder the radio is on, a scan finds one instrument and ends by
// itself, and the instrument answers the text protocol from that folder: memory/ is its memory (a
// folder is a directory, a file's name ends with "_"), log.txt its logger data. Answers come as
// notifications of at most 20 bytes, a moment after the write, as over the air.
using System.Security.Cryptography;
using System.Text;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE;

internal sealed class BluetoothLE : IBluetoothLE
{
    internal static string DeviceFolder => Environment.GetEnvironmentVariable("MASTERLINK_DEVICE");

    public BluetoothState State => string.IsNullOrEmpty(DeviceFolder) ? BluetoothState.Off : BluetoothState.On;

    public IAdapter Adapter { get; } = new Adapter();
}

internal sealed class Adapter : IAdapter
{
    private Instrument _instrument;

    public ScanMode ScanMode { get; set; }

    public bool IsScanning { get; private set; }

    public event EventHandler<DeviceEventArgs> DeviceDiscovered;

    public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

    /// <summary>
    /// ScanMode is ignored, and the scan ends after about half a second here, where Plugin.BLE
    /// scans until its ScanTimeout passes or the scan is cancelled.
    /// </summary>
    public async Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default)
    {
        IsScanning = true;
        try
        {
            await Task.Delay(100, cancellationToken);
            var folder = BluetoothLE.DeviceFolder;
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                if (_instrument?.Folder != folder)
                {
                    _instrument = new Instrument(folder);
                }

                DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = _instrument });
            }

            await Task.Delay(400, cancellationToken);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // A cancelled scan just ends early.
        }
        finally
        {
            IsScanning = false;
        }
    }

    /// <summary>
    /// The connection is made at once here, and connectParameters and the cancellation token are
    /// ignored, where Plugin.BLE waits for the radio to connect.
    /// </summary>
    public Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
    {
        if (device is not Instrument instrument || !Directory.Exists(instrument.Folder))
        {
            throw new DeviceConnectionException(device.Id, device.Name, "The device is out of reach");
        }

        instrument.State = DeviceState.Connected;
        _ = WatchConnectionAsync(instrument);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The instrument is switched off when its folder goes away: the connection is then lost.
    /// </summary>
    private async Task WatchConnectionAsync(Instrument instrument)
    {
        while (instrument.State == DeviceState.Connected)
        {
            await Task.Delay(200);
            if (!Directory.Exists(instrument.Folder))
            {
                instrument.State = DeviceState.Disconnected;
                DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = instrument });
            }
        }
    }
}

internal sealed class Instrument : IDevice, IService
{
    private static readonly Guid SppService = new("ba2cc24b-9ba4-4316-a285-6687ffc3b6ae");
    private static readonly Guid SppCharacteristic = new("6b33011c-383f-4070-9e33-4fcecdbe2dbe");
    private static readonly Guid DeviceInformationService = new("0000180a-0000-1000-8000-00805f9b34fb");
    private static readonly Guid SerialNumberCharacteristic = new("00002a25-0000-1000-8000-00805f9b34fb");
    private static readonly Guid FirmwareCharacteristic = new("00002a26-0000-1000-8000-00805f9b34fb");
    private const string EndOfCommand = "--End-- \r\n";

    private readonly Characteristic _spp;

    internal Instrument(string folder)
    {
        Folder = folder;
        Id = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(Path.GetFullPath(folder))));
        Name = "Braranix " + SerialNumber;
        _spp = new Characteristic(this);
    }

    internal string Folder { get; }

    private string SerialNumber => Path.GetFileName(Path.TrimEndingDirectorySeparator(Folder));

    private string Memory => Path.Combine(Folder, "memory");

    public Guid Id { get; }

    public string Name { get; }

    public DeviceState State { get; internal set; }

    /// <summary>
    /// The same object serves both service ids here, so each characteristic can be had from either
    /// service, where in Plugin.BLE a service gives only its own characteristics.
    /// </summary>
    public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default) =>
        Task.FromResult<IService>(id == SppService || id == DeviceInformationService ? this : null);

    public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
    {
        ICharacteristic characteristic = null;
        if (id == SppCharacteristic)
        {
            characteristic = _spp;
        }
        else if (id == FirmwareCharacteristic)
        {
            characteristic = new Characteristic(Encoding.ASCII.GetBytes("VER3.6"));
        }
        else if (id == SerialNumberCharacteristic)
        {
            characteristic = new Characteristic(Encoding.ASCII.GetBytes(SerialNumber));
        }

        return Task.FromResult(characteristic);
    }

    /// <summary>
    /// One write is one command; the answer is in the shape DeviceManager and StorageManager parse.
    /// </summary>
    internal string Answer(string command)
    {
        var text = command.TrimEnd('\r', '\n');
        if (text == "GETMEM*LIST")
        {
            var entries = Directory.Exists(Memory)
                ? Directory.EnumerateFileSystemEntries(Memory, "*", SearchOption.AllDirectories)
                    .Select(e => "/" + Path.GetRelativePath(Memory, e).Replace('\\', '/'))
                    .Order(StringComparer.Ordinal)
                : Enumerable.Empty<string>();
            return string.Concat(entries.Select(e => e + "\r\n")) + EndOfCommand;
        }

        if (text.StartsWith("GETMEM*FILE*"))
        {
            var file = MemoryPath(text["GETMEM*FILE*".Length..]);
            return File.Exists(file) ? File.ReadAllText(file) + EndOfCommand : "Unknown CMD \r\n";
        }

        if (text.StartsWith("MAKEMEM*DIR*") || text.StartsWith("MAKEMEM*FILE*"))
        {
            var isFolder = text.StartsWith("MAKEMEM*DIR*");
            var argument = text[text.IndexOf('*', "MAKEMEM*".Length)..];
            // From firmware 3.6 the command ends with "*" and its own length.
            var lengthMark = argument.LastIndexOf('*');
            if (lengthMark > 0 && lengthMark < argument.Length - 1 && argument[(lengthMark + 1)..].All(char.IsDigit))
            {
                argument = argument[..lengthMark];
            }

            var target = MemoryPath(argument.TrimStart('*'));
            if (Directory.Exists(target) || File.Exists(target))
            {
                return "EXIST ERROR\r\n";
            }

            if (isFolder)
            {
                Directory.CreateDirectory(target);
            }
            else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                File.WriteAllText(target, string.Empty);
            }

            // The instrument confirms with the length of the command it received.
            return text.Length + "\r\n";
        }

        if (text == "FORMAT")
        {
            if (Directory.Exists(Memory))
            {
                Directory.Delete(Memory, true);
            }

            Directory.CreateDirectory(Memory);
            return "6 \r\n";
        }

        if (text == "GETLOG*ALL")
        {
            var log = Path.Combine(Folder, "log.txt");
            return " -- Logging data --\r\n" + (File.Exists(log) ? File.ReadAllText(log) : string.Empty) +
                   EndOfCommand + "--Finished-- \r\n";
        }

        return "Unknown CMD \r\n";
    }

    private string MemoryPath(string devicePath) => Path.Combine(Memory, devicePath.Trim('/'));
}

internal sealed class Characteristic : ICharacteristic
{
    private readonly Instrument _instrument;
    private readonly object _gate = new();
    private Task _notifications = Task.CompletedTask;

    /// <summary>
    /// The SPP characteristic: writes are commands, answers come as notifications.
    /// </summary>
    internal Characteristic(Instrument instrument) => _instrument = instrument;

    /// <summary>
    /// A read-only characteristic of the Device Information service.
    /// </summary>
    internal Characteristic(byte[] value) => Value = value;

    public byte[] Value { get; private set; }

    public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

    public Task<(byte[] data, int resultCode)> ReadAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult((Value, 0));

    /// <summary>
    /// This does nothing here: the SPP characteristic raises ValueUpdated whether or not updates
    /// were started, where Plugin.BLE raises it only after StartUpdatesAsync.
    /// </summary>
    public Task StartUpdatesAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;

    /// <summary>
    /// The result is always 0 and comes back before any answer is notified, where Plugin.BLE
    /// reports the result of the write on the radio.
    /// </summary>
    public Task<int> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
    {
        var answer = Encoding.UTF8.GetBytes(_instrument.Answer(Encoding.ASCII.GetString(data)));
        lock (_gate)
        {
            _notifications = _notifications.ContinueWith(_ => NotifyAsync(answer)).Unwrap();
        }

        return Task.FromResult(0);
    }

    private async Task NotifyAsync(byte[] answer)
    {
        await Task.Delay(10);
        for (var start = 0; start < answer.Length; start += 20)
        {
            Value = answer[start..Math.Min(start + 20, answer.Length)];
            ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
        }
    }
}
