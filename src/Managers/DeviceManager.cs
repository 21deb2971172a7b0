/*
 * Wraps a Bluetooth LE adapter to scan for, connect to and exchange ASCII commands with one device
 * over a single characteristic. ConnectToDeviceAsync must run first, because it resolves that
 * characteristic, and every command method returns a failure while it is null. Each command
 * subscribes a reply handler to ValueUpdated, starts notifications and writes the command. The
 * handler gathers notification chunks in a field until a terminator arrives, then unsubscribes and
 * raises an event with the reply. The returned Response only reports whether the write went out.
 * Multi-item downloads and uploads chain the next write from inside the reply handler, and every
 * adapter call goes through MakeRequestAsync.
 */
using MasterLink.ApplicationResources;
using MasterLink.Entities.Constants;
using MasterLink.Entities.Models;
using MasterLink.Entities.Responses;
using MasterLink.Interfaces;
using Microsoft.AppCenter.Crashes;
using System.Text;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace MasterLink.Managers;

public class DeviceManager : IDeviceManager
{
    /// <summary>
    /// Both are taken from CrossBluetoothLE.Current once in the constructor and never replaced.
    /// </summary>
    private IAdapter adapter;
    private IBluetoothLE bluetoothBLE;
    /// <summary>
    /// Set by ConnectToDeviceAsync before the connection is attempted, so it holds the last device
    /// tried even if connecting failed.
    /// </summary>
    private IDevice _currentDevice;

    /// <summary>
    /// Download buffer for the reply to the file currently requested; emptied after each completed
    /// file.
    /// </summary>
    private string _fileDetails;

    /// <summary>
    /// Parsed from the firmware characteristic at connect time and passed into every make-dir and
    /// make-file command; stays null if the read fails.
    /// </summary>
    public Version Version { get; set; }
    /// <summary>
    /// One entry per downloaded file, in request order, each holding the full reply text including
    /// its END_OF_COMMAND terminator.
    /// </summary>
    private List<string> _measurmentsDetails;
    /// <summary>
    /// Accumulates memory-list reply chunks until END_OF_COMMAND or an unknown-command reply
    /// arrives.
    /// </summary>
    private string _getDataResult;
    private bool _generalSuccess;
    /// <summary>
    /// Number of items the send loop has moved on to. Zero means the reply being handled confirms
    /// the first item, which SendDataToDeviceAsync already removed from _tempItems.
    /// </summary>
    private int _tempCounter;

    public event EventHandler<DeviceEventArgs> DeviceDiscovered;

    public event EventHandler<DeviceErrorEventArgs> DeviceDisconnected;

    public event EventHandler<Response<string>> DeviceFormated;

    public event EventHandler<Response<string>> DataFromDeviceRecieved;

    public event EventHandler<Response<List<string>>> FileDetailsFromDeviceRecieved;

    public event EventHandler<Response<string>> DataToDeviceSent;

    public event EventHandler<Response<string>> LogsFromDeviceRecieved;

    /// <summary>
    /// Shared by the whole upload. It starts as success, is flipped to failure by any step, and is
    /// raised once through DataToDeviceSent when the upload ends.
    /// </summary>
    private Response<string> _sendingResult;
    /// <summary>
    /// Raised only when writing a download request fails.
    /// </summary>
    private Response<List<string>> _measurmentsDetailsResult;
    /// <summary>
    /// The characteristic used for all command writes and reply notifications. It is set only when
    /// ConnectToDeviceAsync finds it.
    /// </summary>
    private ICharacteristic _characteristic;
    private List<RootNodeListItem> _files;
    private List<RootNodeListItem> _restFolders;
    /// <summary>
    /// Upload queue of device paths. Index 0 is the next item to send or the item awaiting
    /// confirmation.
    /// </summary>
    private List<string> _tempItems;
    private List<string> _tempRestFolders;
    private string _currentPath;
    /// <summary>
    /// Decimal length of the last command written, without END_OF_LINE. Upload replies are compared
    /// against it.
    /// </summary>
    private string _commandLength;
    /// <summary>
    /// Paths requested by the current download, indexed by _restFilesCount.
    /// </summary>
    private List<string> _filesDetails;
    /// <summary>
    /// Starts null. Concatenating the first chunk onto null yields just the chunk, so no
    /// initialisation is needed.
    /// </summary>
    private string _logDetails;
    private string _serialNumber;
    /// <summary>
    /// Path whose confirmation is awaited for every item after the first. It is null until the
    /// first reply is handled.
    /// </summary>
    private string _currentItem;
    private int _restFilesCount;
    /// <summary>
    /// Holds reply chunks that arrived without END_OF_LINE until the rest of the reply comes in.
    /// </summary>
    private string _sendingAnswer;
    /// <summary>
    /// True while _sendingAnswer holds an incomplete reply.
    /// </summary>
    private bool _isCollected;

    public DeviceManager()
    {
        bluetoothBLE = CrossBluetoothLE.Current;
        adapter = CrossBluetoothLE.Current.Adapter;

        // Captured once here. MakeRequestAsync checks bluetoothBLE.State live instead of this
        // property.
        BluetoothState = bluetoothBLE.State;
    }

    public BluetoothState BluetoothState { get; set; }

    /// <summary>
    /// Handlers are detached before they are attached, so repeated scans keep one subscription
    /// each. Device-connection-lost events are forwarded as DeviceDisconnected.
    /// </summary>
    public async Task<Response<string>> ScanningForDevicesAsync(CancellationToken token)
    {
        adapter.ScanMode = ScanMode.LowLatency;
        adapter.DeviceDiscovered -= AdapterOnDeviceDiscovered;
        adapter.DeviceConnectionLost -= AdapterOnDeviceConnectionLost;
        adapter.DeviceDiscovered += AdapterOnDeviceDiscovered;
        adapter.DeviceConnectionLost += AdapterOnDeviceConnectionLost;

        // MakeRequestAsync refuses any call while the adapter is scanning. A second scan started
        // during a running one therefore returns ScanningInProgress, and so does every other
        // command issued during a scan.
        return await MakeRequestAsync(async () =>
        {
            await adapter.StartScanningForDevicesAsync(token);
        });
    }

    private void AdapterOnDeviceConnectionLost(object? sender, DeviceErrorEventArgs e)
    {
        DeviceDisconnected?.Invoke(this, e);
    }

    /// <summary>
    /// Runs connect, then service lookup, then characteristic lookup, each only if the step before
    /// succeeded. Message takes the first failing step's message and stays empty on success.
    /// </summary>
    public async Task<Response<string>> ConnectToDeviceAsync(IDevice device)
    {
        _currentDevice = device;
        var response = new Response<string>();
        string generalMessage = string.Empty;

        var connectResponse = await MakeRequestAsync(async () =>
            {
                var connectParameters = new ConnectParameters();
                await adapter.ConnectToDeviceAsync(device, connectParameters);

            });
        if (connectResponse.IsSuccess)
        {
            var serviceResponse = await MakeRequestAsync(async () =>
            {
                return await _currentDevice.GetServiceAsync(DeviceConstants.SppService);
            });

            if (serviceResponse.IsSuccess && serviceResponse.Result != null)
            {
                var characteristicResponse = await MakeRequestAsync(async () =>
                {
                    return await serviceResponse.Result.GetCharacteristicAsync(DeviceConstants.SppCharacteristic);
                });

                if (characteristicResponse.IsSuccess && characteristicResponse.Result != null)
                {
                    _characteristic = characteristicResponse.Result;

                    // Both reads report nothing back. If they fail, Version and _serialNumber keep
                    // their old values and the connect result is unaffected. An exception from the
                    // read itself or from parsing is not caught here and leaves this method.
                    await GetFirmwareVersionAsync();

                    await GetSerialNumberAsync();

                    response.IsSuccess = characteristicResponse.IsSuccess;
                }
                else
                {
                    generalMessage += characteristicResponse.Message;
                }
            }
            else
            {
                generalMessage += serviceResponse.Message;
            }
        }
        else
        {
            generalMessage += connectResponse.Message;
        }

        response.Message = generalMessage;

        return response;
    }

    private void AdapterOnDeviceDiscovered(object? sender, DeviceEventArgs e)
    {
        DeviceDiscovered?.Invoke(this, e);
    }

    public bool IsDeviceConnected()
    {
        return _currentDevice != null && _currentDevice.State == DeviceState.Connected;
    }

    /// <summary>
    /// Reads the firmware string from the Device Information service, strips "VER" and parses the
    /// rest with the Version constructor. For example, "VER1.2.3" becomes 1.2.3. Text that does not
    /// parse makes the constructor throw.
    /// </summary>
    public async Task GetFirmwareVersionAsync()
    {
        var deviceInformationServiceResponse = await MakeRequestAsync(async () =>
        {
            return await _currentDevice.GetServiceAsync(DeviceConstants.DeviceInformationService);
        });

        if (deviceInformationServiceResponse.IsSuccess && deviceInformationServiceResponse.Result != null)
        {
            var characteristicResponse = await MakeRequestAsync(async () =>
            {
                return await deviceInformationServiceResponse.Result.GetCharacteristicAsync(DeviceConstants.FirmwareDeviceInformationCharacteristic);
            });

            if (characteristicResponse.IsSuccess && characteristicResponse.Result != null)
            {
                var firmwareBytes = await characteristicResponse.Result.ReadAsync();
                string firmwareVersionString = Encoding.Default.GetString(firmwareBytes.data);
                Version = new Version(firmwareVersionString.Replace("VER", string.Empty));
            }
        }
    }

    /// <summary>
    /// Reads the serial-number characteristic and stores the decoded text unchanged.
    /// </summary>
    public async Task GetSerialNumberAsync()
    {
        var deviceInformationServiceResponse = await MakeRequestAsync(async () =>
        {
            return await _currentDevice.GetServiceAsync(DeviceConstants.DeviceInformationService);
        });

        if (deviceInformationServiceResponse.IsSuccess && deviceInformationServiceResponse.Result != null)
        {
            var characteristicResponse = await MakeRequestAsync(async () =>
            {
                return await deviceInformationServiceResponse.Result.GetCharacteristicAsync(DeviceConstants.SerialNumberDeviceInformationCharacteristic);
            });

            if (characteristicResponse.IsSuccess && characteristicResponse.Result != null)
            {
                var serialNumberBytes = await characteristicResponse.Result.ReadAsync();
                _serialNumber = Encoding.Default.GetString(serialNumberBytes.data);
            }
        }
    }

    /// <summary>
    /// A successful return only means the format command was written. The device's verdict arrives
    /// later through DeviceFormated.
    /// </summary>
    public async Task<Response<string>> FormatDeviceAsync()
    {
        if (_characteristic is null)
        {
            return new Response<string>
            {
                IsSuccess = false,
                Result = null,
                Message = AppResources.SomethingWrong
            };
        }

        try
        {
            // The handler is attached and notifications started before the write, so a fast reply
            // cannot be missed.
            _characteristic.ValueUpdated += FormatDevice_ValueUpdated;
            await _characteristic.StartUpdatesAsync();
        }
        catch (Exception)
        {
            _characteristic.ValueUpdated -= FormatDevice_ValueUpdated;
            return new Response<string>
            {
                IsSuccess = false,
                Result = null,
                Message = AppResources.SomethingWrong
            };
        }

        var response = await MakeRequestAsync(async () =>
        {
            await _characteristic.WriteAsync(Encoding.ASCII.GetBytes(DeviceConstants.Commands.Format));
        });
        // Detaching on a failed write keeps the handler from reacting to later, unrelated
        // notifications.
        if (!response.IsSuccess)
        {
            _characteristic.ValueUpdated -= FormatDevice_ValueUpdated;
        }

        return response;
    }

    /// <summary>
    /// Strips a space followed by END_OF_LINE and compares the result with FormatSymbol.
    /// DeviceFormated fires on every notification, so a non-matching chunk raises a failure and the
    /// handler keeps listening. Only a matching reply detaches it.
    /// </summary>
    private void FormatDevice_ValueUpdated(object? sender, CharacteristicUpdatedEventArgs e)
    {
        Response<string> response = new Response<string>();

        var responseMessage = Encoding.Default.GetString(e.Characteristic.Value);
        responseMessage = responseMessage.Replace(" " + DeviceConstants.Commands.END_OF_LINE, "");

        response.IsSuccess = responseMessage.Equals(DeviceConstants.FormatSymbol);

        if (responseMessage.Equals(DeviceConstants.FormatSymbol))
        {
            _characteristic.ValueUpdated -= FormatDevice_ValueUpdated;
        }


        DeviceFormated?.Invoke(this, response);
    }

    /// <summary>
    /// Only the first file is requested here. GetFileDataFromDevice_ValueUpdated requests each
    /// following file when the previous reply completes. An empty list throws at index 0, and the
    /// catch turns that into a failure response.
    /// </summary>
    public async Task<Response<string>> GetFileDataFromDeviceAsync(List<string> filesList)
    {
        if (_characteristic is null)
        {
            return new Response<string>
            {
                IsSuccess = false,
                Result = null,
                Message = AppResources.SomethingWrong
            };
        }

        // Fresh containers per download, so results from an earlier run are not mixed in.
        _measurmentsDetailsResult = new();
        _measurmentsDetails = new();
        _filesDetails = filesList;

        try
        {
            _characteristic.ValueUpdated += GetFileDataFromDevice_ValueUpdated;
            await _characteristic.StartUpdatesAsync();
            await GetFileDetailsAsync(_filesDetails[0]);
        }
        catch (Exception)
        {
            return new Response<string>
            {
                IsSuccess = false,
                Result = null,
                Message = AppResources.SomethingWrong
            };
        }

        return new Response<string> { IsSuccess = true };
    }

    private async Task GetFileDetailsAsync(string file)
    {
        if (_characteristic is null)
            return;

        // TrimStart removes every leading separator character before the path goes into the
        // mem-file command.
        var path = DeviceConstants.Commands.GetMemFile(file.TrimStart(Convert.ToChar(DeviceConstants.SeparatorSymbol)));

        // Recorded as in the upload path, though only GlobalSendItemsToDeviceAsync compares
        // against it.
        _commandLength = path.Replace(DeviceConstants.Commands.END_OF_LINE, "").Length.ToString();

        var response = await MakeRequestAsync(async () =>
        {
            await _characteristic.WriteAsync(Encoding.ASCII.GetBytes(path));
        });

        // A failed write ends the whole download. The counter is reset so the chain in the value
        // handler stops at its completion check, and a failure event is raised.
        if (!response.IsSuccess)
        {
            _measurmentsDetailsResult.IsSuccess = false;
            _measurmentsDetailsResult.Message = AppResources.SomethingWrong;
            _restFilesCount = 0;
            _characteristic.ValueUpdated -= GetFileDataFromDevice_ValueUpdated;
            FileDetailsFromDeviceRecieved?.Invoke(this, _measurmentsDetailsResult);
        }
    }

    /// <summary>
    /// As with formatting, success here only means the log command was written. The logs arrive
    /// through LogsFromDeviceRecieved.
    /// </summary>
    public async Task<Response<string>> GetLogsFromDeviceAsync()
    {
        if (_characteristic is null)
        {
            return new Response<string>
            {
                IsSuccess = false,
                Result = null,
                Message = AppResources.SomethingWrong
            };
        }

        try
        {
            _characteristic.ValueUpdated += GetLogsFromDevice_ValueUpdated;
            await _characteristic.StartUpdatesAsync();
        }
        catch (Exception)
        {
            return new Response<string>
            {
                IsSuccess = false,
                Result = null,
                Message = AppResources.SomethingWrong
            };
        }

        var response = await MakeRequestAsync(async () =>
        {
            await _characteristic.WriteAsync(Encoding.ASCII.GetBytes(DeviceConstants.Commands.GetLogAll + DeviceConstants.Commands.END_OF_LINE));
        });
        if (!response.IsSuccess)
        {
            _characteristic.ValueUpdated -= GetLogsFromDevice_ValueUpdated;
        }

        return response;
    }

    /// <summary>
    /// Chunks accumulate until the buffer ends with END_OF_COMMAND followed by Finished.
    /// LoggerDataString, END_OF_COMMAND and Finished are then removed wherever they occur, and the
    /// rest is trimmed and raised.
    /// </summary>
    private void GetLogsFromDevice_ValueUpdated(object? sender, CharacteristicUpdatedEventArgs e)
    {
        var responce = Encoding.Default.GetString(e.Characteristic.Value);
        _logDetails += responce;

        if (_logDetails.EndsWith(DeviceConstants.Commands.END_OF_COMMAND + DeviceConstants.Commands.Finished))
        {
            var result = _logDetails.Replace(DeviceConstants.LoggerDataString, "")
                                    .Replace(DeviceConstants.Commands.END_OF_COMMAND, "")
                                    .Replace(DeviceConstants.Commands.Finished, "");

            _characteristic.ValueUpdated -= GetLogsFromDevice_ValueUpdated;
            LogsFromDeviceRecieved?.Invoke(this, new Response<string>
            {
                IsSuccess = true,
                Result = result.Trim(),
            });

            // Cleared after raising so the next log request starts from an empty buffer.
            _logDetails = string.Empty;
        }
    }

    /// <summary>
    /// _restFilesCount is both the number of files received and the index of the next one to
    /// request. It is reset to 0 once all files are in or the device refuses one, so the next
    /// download starts from the beginning.
    /// </summary>
    private async void GetFileDataFromDevice_ValueUpdated(object? sender, CharacteristicUpdatedEventArgs e)
    {
        var responce = Encoding.Default.GetString(e.Characteristic.Value);
        _fileDetails += responce;

        // A buffer ending in END_OF_COMMAND is one finished file. Until then, chunks keep
        // accumulating across notifications.
        if (_fileDetails.EndsWith(DeviceConstants.Commands.END_OF_COMMAND))
        {
            _restFilesCount++;
            _measurmentsDetails.Add(_fileDetails);

            // Example with three files: after the first reply the count is 1, below 3, so file
            // index 1 is requested. After the third reply the count equals 3 and the results are
            // raised.
            if (_restFilesCount < _filesDetails.Count)
            {
                _fileDetails = string.Empty;
                await GetFileDetailsAsync(_filesDetails[_restFilesCount]);
            }

            // Checked after the awaited request. If that write failed, GetFileDetailsAsync has
            // already reset the counter to 0 and raised the failure, so this does not also report
            // success.
            if (_restFilesCount == _filesDetails.Count)
            {
                _restFilesCount = 0;
                _characteristic.ValueUpdated -= GetFileDataFromDevice_ValueUpdated;
                FileDetailsFromDeviceRecieved?.Invoke(this, new Response<List<string>>
                {
                    IsSuccess = true,
                    Result = _measurmentsDetails,
                });

                _fileDetails = string.Empty;
            }
        }
        else if (_fileDetails.Contains(DeviceConstants.UnknownCMD))
        {
            _restFilesCount = 0;
            _characteristic.ValueUpdated -= GetFileDataFromDevice_ValueUpdated;
            FileDetailsFromDeviceRecieved?.Invoke(this, new Response<List<string>>
            {
                IsSuccess = false,
                Message = AppResources.SomethingWrong
            });

            _fileDetails = string.Empty;
        }
    }

    /// <summary>
    /// Requests the memory listing. DataFromDeviceRecieved later carries the raw reply text with
    /// its END_OF_COMMAND terminator still included.
    /// </summary>
    public async Task<Response<string>> GetDataFromDeviceAsync()
    {
        if(_characteristic is null)
        {
            return new Response<string>
            {
                IsSuccess = false,
                Result = null,
                Message = AppResources.SomethingWrong
            };
        }

        try
        {
            _characteristic.ValueUpdated += GetDataFromDevice_ValueUpdated;
            await _characteristic.StartUpdatesAsync();
        }
        catch (Exception)
        {
            return new Response<string>
            {
                IsSuccess = false,
                Result = null,
                Message = AppResources.SomethingWrong
            };
        }

        var response = await MakeRequestAsync(async () =>
        {
            await _characteristic.WriteAsync(Encoding.ASCII.GetBytes(DeviceConstants.Commands.GetMemList));
        });
        if (!response.IsSuccess)
        {
            _characteristic.ValueUpdated -= GetDataFromDevice_ValueUpdated;
        }

        return response;
    }

    /// <summary>
    /// The reply counts as complete once the buffer ends with END_OF_COMMAND. It fails as soon as
    /// the buffer contains UnknownCMD. Either way the buffer is cleared afterwards.
    /// </summary>
    private void GetDataFromDevice_ValueUpdated(object? sender, CharacteristicUpdatedEventArgs e)
    {
        var responce = Encoding.Default.GetString(e.Characteristic.Value);
        _getDataResult += responce;

        if (_getDataResult.EndsWith(DeviceConstants.Commands.END_OF_COMMAND))
        {
            _characteristic.ValueUpdated -= GetDataFromDevice_ValueUpdated;

            DataFromDeviceRecieved?.Invoke(this, new Response<string>
            {
                IsSuccess = true,
                Result = _getDataResult,
            });

            _getDataResult = string.Empty;
        }
        else if (_getDataResult.Contains(DeviceConstants.UnknownCMD))
        {
            _characteristic.ValueUpdated -= GetDataFromDevice_ValueUpdated;

            DataFromDeviceRecieved?.Invoke(this, new Response<string>
            {
                IsSuccess = false,
                Message = AppResources.SomethingWrong,
            });

            _getDataResult = string.Empty;
        }
    }

    /// <summary>
    /// Builds the upload queue with folders first, then files in CreatedAt order. The first item is
    /// written here, and each later item is written from the reply handler once the device confirms
    /// the previous one. Whether a path is sent as a file or a folder depends only on whether it
    /// ends with FileIdentificatorSymbol.
    /// </summary>
    public async Task SendDataToDeviceAsync(List<RootNodeListItem> items)
    {
        if (_characteristic is null)
            return;

        // Resetting both makes the first confirmation skip the removal step in
        // GlobalSendItemsToDeviceAsync.
        _tempCounter = 0;
        _currentItem = null;

        var foldersFirst = items!.Where(i => i.IsFolder).OrderBy(i => i.CreatedAt).ToList();
        var filesSecond = items!.Where(i => !i.IsFolder).OrderBy(i => i.CreatedAt).ToList();

        _tempItems = new();

        _tempItems.AddRange(ModifyCollectionToSend(foldersFirst));
        _tempItems.AddRange(filesSecond.Select(i => i.Path).ToList());

        _sendingResult = new Response<string>
        {
            IsSuccess = true
        };

        // A failure to start notifications ends the send as failed, since no reply could arrive.
        try
        {
            _characteristic.ValueUpdated += SendDataToDevice_ValueUpdated;
            await _characteristic.StartUpdatesAsync();
        }
        catch (Exception)
        {
            _sendingResult.IsSuccess = false;
            _sendingResult.Message = AppResources.SomethingWrongWithSending;
            _characteristic.ValueUpdated -= SendDataToDevice_ValueUpdated;
            DataToDeviceSent?.Invoke(this, _sendingResult);
            return;
        }

        // An empty queue finishes at once with DataToDeviceSent reporting success.
        if (_tempItems is not null && _tempItems.Any())
        {
            bool sendingResult;

            var item = _tempItems[0];

            if (item.EndsWith(DeviceConstants.FileIdentificatorSymbol))
            {
                sendingResult = await SendFirstFileToDeviceAsync(item);
            }
            else
            {
                sendingResult = await SendFirstFolderToDeviceAsync(item);
            }

            // The first item is dequeued as soon as it is written, before its reply. This is why
            // GlobalSendItemsToDeviceAsync skips the removal when _tempCounter is 0.
            _tempItems.RemoveAt(0);

            if (!sendingResult)
            {
                _sendingResult.IsSuccess = false;
                _sendingResult.Message = AppResources.SomethingWrongWithSending;
                _characteristic.ValueUpdated -= SendDataToDevice_ValueUpdated;
                DataToDeviceSent?.Invoke(this, _sendingResult);
                _tempItems.Clear();
            }
            else
            {
                _sendingResult.IsSuccess = true;
            }
        }
        else
        {
            _characteristic.ValueUpdated -= SendDataToDevice_ValueUpdated;
            DataToDeviceSent?.Invoke(this, _sendingResult);
        }
    }

    /// <summary>
    /// Collects folder paths level by level, from 1 up to the number of folders, reversing the
    /// input order within each level. Folders whose Level is below 1 or above that count are not
    /// included. Example: a(L1), b(L2), c(L1) in that order gives [c, a, b], so lower levels are
    /// always created first.
    /// </summary>
    private List<string> ModifyCollectionToSend(List<RootNodeListItem> items)
    {
        List<string> orderedPaths = new List<string>();

        for (int i = 1; i < items.Count + 1; i++)
        {
            List<string> levelPaths = items.Where(n => n.Level == i).Select(n => n.Path).ToList();
            levelPaths.Reverse();
            orderedPaths.AddRange(levelPaths);
        }

        return orderedPaths;
    }

    #region Send files

    private async Task<bool> SendFirstFolderToDeviceAsync(string item)
    {
        // MakeMemDir receives the firmware Version, so it must be read at connect time before any
        // sending. _commandLength holds the reply that GlobalSendItemsToDeviceAsync expects back.
        var path = DeviceConstants.Commands.MakeMemDir(item, Version);

        _commandLength = path.Replace(DeviceConstants.Commands.END_OF_LINE, "").Length.ToString();

        return (await MakeRequestAsync(async () =>
        {
            await _characteristic.WriteAsync(Encoding.ASCII.GetBytes(path));
        })).IsSuccess;
    }

    /// <summary>
    /// Builds the make-file command the same way as for folders, and records its expected reply
    /// length.
    /// </summary>
    private async Task<bool> SendFirstFileToDeviceAsync(string item)
    {
        var path = DeviceConstants.Commands.MakeMemFile(item, Version);

        _commandLength = path.Replace(DeviceConstants.Commands.END_OF_LINE, "").Length.ToString();

        return (await MakeRequestAsync(async () =>
        {
            await _characteristic.WriteAsync(Encoding.ASCII.GetBytes(path));
        })).IsSuccess;
    }

    /// <summary>
    /// Used for items after the first. A false result makes SendItemToDeviceAsync end the upload as
    /// failed.
    /// </summary>
    private async Task<bool> SendFolderToDeviceAsync(string item)
    {
        var path = DeviceConstants.Commands.MakeMemDir(item, Version);

        _commandLength = path.Replace(DeviceConstants.Commands.END_OF_LINE, "").Length.ToString();

        return (await MakeRequestAsync(async () =>
        {
            await _characteristic.WriteAsync(Encoding.ASCII.GetBytes(path));
        })).IsSuccess;
    }

    private async Task<bool> SendFileToDeviceAsync(string item)
    {
        var path = DeviceConstants.Commands.MakeMemFile(item, Version);

        _commandLength = path.Replace(DeviceConstants.Commands.END_OF_LINE, "").Length.ToString();

        return (await MakeRequestAsync(async () =>
        {
            await _characteristic.WriteAsync(Encoding.ASCII.GetBytes(path));
        })).IsSuccess;
    }

    /// <summary>
    /// Reassembles replies that may be split across notifications. A reply that arrives whole, with
    /// END_OF_LINE and nothing buffered, is handled at once. A chunk without END_OF_LINE is
    /// buffered and _isCollected is set. A later chunk carrying END_OF_LINE completes it. Example:
    /// "1" then "2"+END_OF_LINE gives the data "12".
    /// </summary>
    private async void SendDataToDevice_ValueUpdated(object? sender, CharacteristicUpdatedEventArgs e)
    {
        var answer = Encoding.Default.GetString(e.Characteristic.Value);

        if (answer.Contains(DeviceConstants.Commands.END_OF_LINE) && _isCollected is false)
        {
            var temp = _isCollected is true ? _sendingAnswer : answer;
            _isCollected = false;

            // END_OF_LINE and surrounding whitespace are removed so the text can be compared
            // directly with _commandLength.
            var data = temp.Replace(DeviceConstants.Commands.END_OF_LINE, "")
                .Trim();

            _sendingAnswer = string.Empty;

            await GlobalSendItemsToDeviceAsync(data);
        }
        else
        {
            if (answer.Contains(DeviceConstants.Commands.END_OF_LINE) && _isCollected is true)
            {
                _sendingAnswer += answer;

                var data = _sendingAnswer
                    .Replace(DeviceConstants.Commands.END_OF_LINE, "")
                    .Trim();

                _sendingAnswer = string.Empty;

                await GlobalSendItemsToDeviceAsync(data);
            }

            // After a reply completed in the branch above, GlobalSendItemsToDeviceAsync has
            // already cleared _isCollected. A chunk containing END_OF_LINE therefore skips this
            // block instead of being buffered again.
            if (!answer.Contains(DeviceConstants.Commands.END_OF_LINE) || _isCollected is true)
            {
                _sendingAnswer += answer;
                _isCollected = true;

                if (_sendingAnswer.Contains(DeviceConstants.Commands.END_OF_LINE) && _isCollected is true)
                {
                    _isCollected = false;
                    var data = _sendingAnswer.Replace(DeviceConstants.Commands.END_OF_LINE, "")
                   .Trim();

                    _sendingAnswer = string.Empty;

                    await GlobalSendItemsToDeviceAsync(data);
                }
            }
        }
    }

    /// <summary>
    /// Drives the send protocol one item at a time. The device replies to each make-dir or
    /// make-file command with the length of the command it received, not counting END_OF_LINE. A
    /// reply equal to _commandLength confirms the item, and the next item goes out only after that.
    /// For example, if "MKDIR /a" plus END_OF_LINE is written, the expected reply is "8".
    /// </summary>
    private async Task GlobalSendItemsToDeviceAsync(string data)
    {
        // Cleared first so the reassembly in SendDataToDevice_ValueUpdated starts fresh for the
        // next reply.
        _isCollected = false;
        if (data == _commandLength)
        {
            if (_tempCounter != 0)
            {
                // List.Remove drops only the first matching path, so a path queued twice is
                // confirmed one copy at a time.
                _tempItems.Remove(_currentItem);
            }

            if (_tempItems.Count == 0)
            {
                _characteristic.ValueUpdated -= SendDataToDevice_ValueUpdated;
                DataToDeviceSent?.Invoke(this, _sendingResult);
            }
            else
            {
                _tempCounter++;
                _currentItem = _tempItems[0];
                await SendItemToDeviceAsync(_tempItems[0]);
            }
        }
        else if (data == DeviceConstants.EXISTResponseMessage)
        {
            if (_tempItems.Count == 0)
            {
                _sendingAnswer = string.Empty;
                _characteristic.ValueUpdated -= SendDataToDevice_ValueUpdated;
                DataToDeviceSent?.Invoke(this, _sendingResult);
            }
            else
            {
                // For the first item _currentItem is still null, so Remove finds nothing and the
                // already-dequeued first item is not removed twice.
                _tempItems.Remove(_currentItem);
                _tempCounter++;

                if (_tempItems.Count != 0)
                {
                    _currentItem = _tempItems[0];
                    await SendItemToDeviceAsync(_tempItems[0]);
                }
                else
                {
                    _characteristic.ValueUpdated -= SendDataToDevice_ValueUpdated;
                    DataToDeviceSent?.Invoke(this, _sendingResult);
                }
            }
        }
        else if (data.Contains("Unknown"))
        {
            _sendingAnswer = string.Empty;
            _sendingResult.IsSuccess = false;
            _sendingResult.Message = AppResources.SomethingWrongWithSending;
            _characteristic.ValueUpdated -= SendDataToDevice_ValueUpdated;
            DataToDeviceSent?.Invoke(this, _sendingResult);


        }
        else if (data != _commandLength)
        {
            _sendingAnswer = string.Empty;
            _sendingResult.IsSuccess = false;
            _sendingResult.Message = AppResources.SomethingWrongWithSending;
            _characteristic.ValueUpdated -= SendDataToDevice_ValueUpdated;
            DataToDeviceSent?.Invoke(this, _sendingResult);
        }
    }

    /// <summary>
    /// Sends a queued item as a file or a folder by its FileIdentificatorSymbol suffix. A failed
    /// write clears the queue, detaches the handler and raises the failure, so no further replies
    /// drive the loop.
    /// </summary>
    private async Task SendItemToDeviceAsync(string tempItem)
    {
        if (_characteristic is null)
            return;

        if (tempItem.EndsWith(DeviceConstants.FileIdentificatorSymbol))
        {
            var sendingResult = await SendFileToDeviceAsync(tempItem);

            if (!sendingResult)
            {
                _tempItems.Clear();
                _sendingResult.IsSuccess = false;
                _sendingResult.Message = AppResources.SomethingWrongWithSending;
                _characteristic.ValueUpdated -= SendDataToDevice_ValueUpdated;
                DataToDeviceSent?.Invoke(this, _sendingResult);
            }
        }
        else
        {
            var sendingResult = await SendFolderToDeviceAsync(tempItem);

            if (!sendingResult)
            {
                _tempItems.Clear();
                _sendingResult.IsSuccess = false;
                _sendingResult.Message = AppResources.SomethingWrongWithSending;
                _characteristic.ValueUpdated -= SendDataToDevice_ValueUpdated;
                DataToDeviceSent?.Invoke(this, _sendingResult);
            }
        }
    }

    #endregion

    /// <summary>
    /// Runs the action only when the adapter exists, is not scanning and Bluetooth is on. A
    /// non-null result becomes a success carrying it. A null result is a failure with
    /// SomethingWrong. A boxed bool counts as the outcome itself: true is success without a Result
    /// and false is failure.
    /// </summary>
    public async Task<Response<T>> MakeRequestAsync<T>(Func<Task<T>> mainAction) where T : class
    {
        var response = new Response<T>();
        try
        {
            if (adapter != null && !adapter.IsScanning)
            {
                if (bluetoothBLE.State == BluetoothState.On)
                {
                    var result = await mainAction.Invoke();

                    if (result is bool boolRes)
                    {
                        if (boolRes)
                        {
                            response.IsSuccess = true;
                            return response;
                        }
                        else
                        {
                            response.Result = null;
                            response.Message = AppResources.SomethingWrong;
                            return response;
                        }
                    }
                    else if (result != null)
                    {
                        response.IsSuccess = true;
                        response.Result = result;
                        return response;
                    }
                    else
                    {
                        response.Result = null;
                        response.Message = AppResources.SomethingWrong;
                        return response;
                    }
                }
                else
                {
                    response.Result = null;
                    response.Message = AppResources.BluetoothIsOff;
                    return response;
                }
            }
            else
            {
                response.Result = null;
                response.Message = AppResources.ScanningInProgress;
            }
        }
        catch (DeviceConnectionException ex)
        {
            Crashes.TrackError(ex);

            response.IsSuccess = false;
            response.Result = null;
            response.Message = AppResources.SomethingWrong;
        }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);
            response.IsSuccess = false;
            response.Result = null;
            response.Message = AppResources.SomethingWrong;
            Console.WriteLine(ex);
        }
        return response;
    }

    /// <summary>
    /// Success means only that the action finished without throwing. Unlike the generic overload,
    /// the general catch here does not report the exception to Crashes.
    /// </summary>
    public async Task<Response<string>> MakeRequestAsync(Func<Task> mainAction)
    {
        var response = new Response<string>();
        try
        {
            if (adapter != null && !adapter.IsScanning)
            {
                if (bluetoothBLE.State == BluetoothState.On)
                {
                    await mainAction.Invoke();
                    response.IsSuccess = true;
                    return response;
                }
                else
                {
                    response.Result = null;
                    response.Message = AppResources.BluetoothIsOff;
                    return response;
                }
            }
            else
            {
                response.Result = null;
                response.Message = AppResources.ScanningInProgress;
            }
        }
        catch (DeviceConnectionException ex)
        {
            Crashes.TrackError(ex);

            response.IsSuccess = false;
            response.Result = null;
            response.Message = AppResources.SomethingWrong;
        }
        catch (Exception)
        {
            response.IsSuccess = false;
            response.Result = null;
            response.Message = AppResources.SomethingWrong;
        }
        return response;
    }
}
