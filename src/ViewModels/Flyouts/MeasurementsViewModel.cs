/*
 * Drives the measurements page. It shows one folder level of a node tree kept by the storage
 * manager, and lets the user move through it, rename or delete nodes, and export it as a PDF
 * report or a JSON file. The tree is filled from a picked JSON file or from the device. For the
 * device, GetData asks for the listing, the data handler picks out the file rows and requests
 * their contents, and the file-details handler builds the tree from the saved listing plus the
 * returned contents. _rootNodeItemsListTemp is the working list for the level being shown, and
 * RootNodeItemsList is its copy that the page binds to. Device events are handled only while
 * PageName is the measurements page, and UI updates are posted to the main thread.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Burkus.Mvvm.Maui;
using MasterLink.ApplicationResources;
using MasterLink.Entities.Constants;
using MasterLink.Entities.Enums;
using MasterLink.Entities.Models;
using MasterLink.Entities.Responses;
using MasterLink.Enums;
using MasterLink.Helpers;
using MasterLink.Interfaces;
using MasterLink.Managers;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;


namespace MasterLink.ViewModels.Flyouts;

public partial class MeasurementsViewModel : BaseViewModel
{
    /// <summary>
    /// ParentId given to the root item. TapItem compares the parent Id it finds for a two-dots tap
    /// against it to decide whether the rebuilt level gets another two-dots entry.
    /// </summary>
    private const string RootParentId = "1";
    /// <summary>
    /// Id shared by every synthetic two-dots entry. TapItem treats any item with this Id as the way
    /// up and lists items through GetItemsByParentParentId using the entry's ParentId.
    /// </summary>
    private const string TwoDotsId = "0";

    private readonly IAlertDialogService _alertDialogService;
    private readonly IDeviceManager _deviceManager;
    private readonly IStorageManager _storageManager;
    private readonly IPDFCreator _pdfCreator;

    /// <summary>
    /// Working list for the current level, copied into RootNodeItemsList once built. The device
    /// handlers tap its first element after a load, and ClearAllNode leaves the root item there.
    /// </summary>
    private ObservableCollection<RootNodeListItem> _rootNodeItemsListTemp;

    /// <summary>
    /// Path of the JSON file opened by OpenFile. When set, ShareFile shares that file as it is
    /// instead of generating JSON from storage. ClearAllNode resets it to null.
    /// </summary>
    private string _fileFullPath;
    /// <summary>
    /// Raw listing from the last successful data event, kept because the file-details event arrives
    /// later and builds the tree from it.
    /// </summary>
    private string _fileAsString;
    private string _currentId;
    /// <summary>
    /// Paths collected by GetItems for filtering. It is emptied at the end of each GetItems call so
    /// paths do not carry over into the next report.
    /// </summary>
    private List<string> _listOfPathes;
    [ObservableProperty] private ObservableCollection<Customer> _customers;
    [ObservableProperty] private Customer _customer;

    [ObservableProperty] private string _comment;
    [ObservableProperty] private string _currentPath;
    [ObservableProperty] private ObservableCollection<RootNodeListItem> _rootNodeItemsList;
    [ObservableProperty] private string _customerName;
    [ObservableProperty] private bool _isPickerEnabled;

    /// <summary>
    /// True while folder checkboxes are shown. In this mode SavePDF refuses to build a report when
    /// nothing is ticked.
    /// </summary>
    private bool _isSelectedMode;

    public MeasurementsViewModel(
        INavigationService navigationService,
        ISettingsService settingsService,
        IAlertDialogService alertDialogService,
        IDeviceManager deviceManager,
        IStorageManager storageManager,
        IPDFCreator pdfCreator)
        : base(navigationService, settingsService)
    {
        _alertDialogService = alertDialogService;
        _deviceManager = deviceManager;
        _storageManager = storageManager;
        _pdfCreator = pdfCreator;

        // Both handlers are attached once here. Each returns early unless PageName is the
        // measurements page, which ViewAppeared sets.
        _deviceManager.DataFromDeviceRecieved += DeviceManagerOnDataFromDeviceRecieved;
        _deviceManager.FileDetailsFromDeviceRecieved += DeviceManagerOnFileDetailsFromDeviceRecieved;

        _listOfPathes = new();
    }

    /// <summary>
    /// Reloads the customer picker and resets the displayed tree to a single root item, whose Id
    /// comes from settings and whose Path is the separator symbol. The stored tree is left as it
    /// is.
    /// </summary>
    public override void ViewAppeared()
    {
        Customers = _storageManager.GetCustomers().ToObservableCollection();
        // The picker is disabled when storage returns no customers.
        IsPickerEnabled = Customers.HasAny();

        _rootNodeItemsListTemp = new()
        {
            new RootNodeListItem
            {
                Name = AppResources.Root,
                IsFolder = true,
                Id = settingsService.RootId,
                ParentId = RootParentId,
                Path = DeviceConstants.SeparatorSymbol,
                CreatedAt = DateTime.Now
            }
        };
        RootNodeItemsList = new(_rootNodeItemsListTemp);
        
        // Setting PageName here is what lets the device handlers act on their events.
        PageName = PageEnum.MeasurementsPage;

        DeviceName = settingsService.DeviceName;
        UserName = settingsService.UserName;

        _rootNodeItemsListTemp = new()
        {
            new RootNodeListItem
            {
                Name = AppResources.Root,
                IsFolder = true,
                Id = settingsService.RootId,
                ParentId = RootParentId,
                Path = DeviceConstants.SeparatorSymbol,
                CreatedAt = DateTime.Now
            }
        };
        RootNodeItemsList = new(_rootNodeItemsListTemp);
        base.ViewAppeared();
    }

    [RelayCommand]
    private async Task OpenFile()
    {
        // Only RightButton continues. Any other answer leaves the tree untouched.
        if (await _alertDialogService.ShowOkCancelPopup(AppResources.Warning, AppResources.AllDataWillBeDeleted,
                AppResources.Cancel,
                AppResources.Ok) == PopupTwiceButtons.RightButton)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                ClearAllNode();

                // The filter names the type per platform: a uniform type identifier on iOS, a MIME
                // type on Android and an extension on WinUI. Other platforms get no entry.
                PickOptions options = new PickOptions
                {
                    PickerTitle = AppResources.PleaseSelectFile,
                    FileTypes = new FilePickerFileType(
                        new Dictionary<DevicePlatform, IEnumerable<string>>
                        {
                            { DevicePlatform.iOS, new[] { "public.json" } },
                            { DevicePlatform.Android, new[] { "application/json" } },
                            { DevicePlatform.WinUI, new[] { ".json" } },
                            
                        })
                };

                try
                {
                    var result = await FilePicker.PickAsync(options);
                    if (result != null)
                    {
                        string fileAsString = File.ReadAllText(result.FullPath);
                        // The path is kept even when the content turns out blank, so ShareFile
                        // then shares this file rather than generating one.
                        _fileFullPath = result.FullPath;
                        // A whitespace-only file is reported as damaged, and nothing is loaded.
                        if (!string.IsNullOrWhiteSpace(fileAsString))
                        {
                            var (comment, treeAsString, listOfData) = ConvertJsonToString(fileAsString);
                            Comment = comment;
                            _storageManager.CreateTreeFromFile(treeAsString, settingsService.RootId, listOfData);

                            await ShowMessageAsync(AppResources.FileLoadedSuccessfully);
                        }
                        else
                        {
                            await ShowMessageAsync(AppResources.FileDamaged);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reading, parsing or building is logged, and the view falls
                    // back to an empty tree rooted at the configured root Id.
                    Crashes.TrackError(ex);
                    await ShowMessageAsync(AppResources.SomethingWrong);

                    RootNodeItemsList = _storageManager.CreateEmptyTree(new RootNodeListItem
                    {
                        Name = AppResources.Root,
                        IsFolder = true,
                        Id = settingsService.RootId,
                        ParentId = RootParentId,
                        Path = DeviceConstants.SeparatorSymbol,
                        CreatedAt = DateTime.Now
                    });
                }
            });
        }
    }

    /// <summary>
    /// Flattens the export format. Each MemNodes entry adds its MemPath followed by END_OF_LINE to
    /// one string, and each non-blank MemData is appended to a list in node order. For example,
    /// nodes P1 without data and P2 with data D give "P1"+EOL+"P2"+EOL and the list [D]. So list
    /// positions do not follow node positions once a node has no data.
    /// </summary>
    private Tuple<string, string, List<string>> ConvertJsonToString(string fileAsJson)
    {
        var comment = string.Empty;
        var treeAsString = string.Empty;
        var listOfData = new List<string>();

        var fileDeserialized = JsonConvert.DeserializeObject<ExportNodeInfo>(fileAsJson);
        // JSON text "null" deserializes to null, and then all three results stay empty.
        if (fileDeserialized != null)
        {
            comment = fileDeserialized.Comment;
            for (var i = 0; i < fileDeserialized.MemNodes.Count; i++)
            {
                if (i < fileDeserialized.MemNodes.Count)
                {
                    // Every path, including the last one, ends with END_OF_LINE.
                    treeAsString += fileDeserialized.MemNodes[i].MemPath + DeviceConstants.Commands.END_OF_LINE;

                    if (!string.IsNullOrWhiteSpace(fileDeserialized.MemNodes[i].MemData))
                    {
                        listOfData.Add(fileDeserialized.MemNodes[i].MemData);
                    }
                }
                else
                {
                    treeAsString += fileDeserialized.MemNodes[i].MemPath;

                    if (!string.IsNullOrWhiteSpace(fileDeserialized.MemNodes[i].MemData))
                    {
                        listOfData.Add(fileDeserialized.MemNodes[i].MemData);
                    }
                }
            }
        }

        return new(comment, treeAsString, listOfData);
    }

    [RelayCommand]
    private async Task Select()
    {
        // Each call toggles selection mode, and the folder checkboxes follow it, so calling it
        // twice restores the previous state. File items never get a checkbox.
        _isSelectedMode = !_isSelectedMode;

        // The flags are changed on a copied list, and a new collection is assigned so the bound
        // property gets a fresh instance.
        var listOfMemNodes = RootNodeItemsList.ToList();
        foreach (var item in listOfMemNodes)
        {
            if (item.IsFolder)
            {
                item.IsSelectionVisible = _isSelectedMode;
            }
        }

        RootNodeItemsList = listOfMemNodes.ToObservableCollection();
    }

    [RelayCommand]
    private async Task RenameNode(RootNodeListItem node)
    {
        var result = await _alertDialogService.ShowInputPopup(
            node.IsFolder ? AppResources.InputFolderName : AppResources.InputFileName,
            ValidationResources.ValidFolderName,
            ValidationResources.NameIsUse,
            AppResources.Ok);

        if (string.IsNullOrWhiteSpace(result))
        {
            return;
        }
        _storageManager.RefreshNodeItem(node, result);
    }

    [RelayCommand]
    private async Task RemoveNode(RootNodeListItem node)
    {
        var result = await _alertDialogService.ShowOkCancelPopup(AppResources.Warning, AppResources.WantDeleteNode,
            AppResources.Cancel,
            AppResources.Ok);
        if (result == PopupTwiceButtons.RightButton)
        {
            _currentId = node.Id;
            // The parent Id is read before removal because the node is gone from storage
            // afterwards.
            string parentId = node.ParentId;

            _storageManager.RemoveNodeItem(node);

            var siblingItems = _storageManager.GetItemsByParentId(parentId);
            _rootNodeItemsListTemp = new();
            // Dated five days back so the CreatedAt sort puts it ahead of any node created within
            // the last five days.
            var twoDots = new RootNodeListItem
            {
                Name = AppResources.TwoDots, IsFolder = false, IsDots = true, Id = TwoDotsId,
                CreatedAt = DateTime.Now.AddDays(-5)
            }; //two dots item 
            // A two-dots entry's ParentId holds the Id of the folder whose level is shown, so
            // tapping it lists the level above.
            twoDots.ParentId = parentId;
            _rootNodeItemsListTemp.Add(twoDots);
            _rootNodeItemsListTemp.AddRange(siblingItems);
            var resultList =
                new ObservableCollection<RootNodeListItem>((_rootNodeItemsListTemp.ToObservableCollection())
                    .OrderBy(i => i.CreatedAt));
            // The bound list is replaced on the main thread because this runs after an awaited
            // popup.
            Device.BeginInvokeOnMainThread(() => { RootNodeItemsList = new(resultList); });
        }
    }

    /// <summary>
    /// Depth-first removal: each node whose ParentId equals nodeId is removed, then the same search
    /// runs for its children against a fresh GetAllNodeItems list.
    /// </summary>
    private void RemoveChildrenItems(List<RootNodeListItem> items, string nodeId)
    {
        foreach (var item in items)
        {
            if (item.ParentId == nodeId)
            {
                _currentId = item.Id;

                _storageManager.RemoveNodeItem(item);

                RemoveChildrenItems(_storageManager.GetAllNodeItems(), _currentId);
            }
        }
    }

    [RelayCommand]
    private void TapItem(RootNodeListItem item)
    {
        try
        {
            if (!item.IsFolder && !item.IsDots)
            {
                return;
            }

            // With nothing stored yet, tapping a folder seeds storage with that item so the
            // lookups below have something to find.
            if (!_storageManager.GetAllNodeItems().HasAny() && !item.IsDots)
            {
                _storageManager.CreateEmptyTree(item);
            }

            // Both properties share one new empty collection until the copy at the end gives the
            // page its own instance.
            RootNodeItemsList = _rootNodeItemsListTemp = new();

            var items = new List<RootNodeListItem>();
            string parentParentId = null;
            if (item.Id.Equals(TwoDotsId))
            {
                // Id of the folder above the one being left. It becomes the ParentId of the next
                // two-dots entry.
                parentParentId = _storageManager.FindNodeItemByParentId(item.ParentId);
                items = _storageManager.GetItemsByParentParentId(item.ParentId);
                // When that level returns no items, reading the first one throws, and the catch
                // below logs it.
                CurrentPath = items[0].ParentPath;
            }
            else
            {
                items = _storageManager.GetItemsByParentId(item.Id);
                CurrentPath = item.Path;
            }

            // Children are shown oldest first.
            var resultItems = new ObservableCollection<RootNodeListItem>(items.OrderBy(i => i.CreatedAt));

            // For a folder tap parentParentId stays null, so a two-dots entry is added. For a
            // two-dots tap it is left out when the Id found equals RootParentId, the ParentId the
            // root item is created with.
            if (parentParentId != RootParentId)
            {
                RootNodeListItem twoDots;
                if (item.Id.Equals(TwoDotsId))
                {
                    twoDots = new RootNodeListItem
                    {
                        Name = AppResources.TwoDots, IsFolder = false, IsDots = true, Id = TwoDotsId,
                        ParentId = parentParentId, CreatedAt = DateTime.Now.AddDays(-5)
                    }; //two dots item 
                    _rootNodeItemsListTemp.Add(twoDots);
                }
                else
                {
                    // Going down, the entry points at the tapped folder, so tapping it returns to
                    // the level that folder sits in.
                    twoDots = new RootNodeListItem
                    {
                        Name = AppResources.TwoDots, IsFolder = false, IsDots = true, Id = TwoDotsId,
                        ParentId = item.Id,
                        CreatedAt = DateTime.Now.AddDays(-5)
                    }; //two dots item 
                    _rootNodeItemsListTemp.Add(twoDots);
                }
            }

            _rootNodeItemsListTemp.AddRange(resultItems);

            RootNodeItemsList = new(_rootNodeItemsListTemp);
        }
        catch (Exception exception)
        {
            Crashes.TrackError(exception);
            Console.WriteLine(exception);
        }
    }

    [RelayCommand]
    private async Task ClearNode()
    {
        if (await _alertDialogService.ShowOkCancelPopup(AppResources.Warning, AppResources.LocalNodeWillRemove,
                AppResources.Cancel,
                AppResources.Ok) == PopupTwiceButtons.RightButton)

        {
            Device.BeginInvokeOnMainThread(ClearAllNode);
            await ShowMessageAsync(AppResources.RemoveLocalNodeTreeMessage);
        }
    }

    /// <summary>
    /// Resets the view to the root item alone and forgets the opened file, so ShareFile generates
    /// JSON again. It also empties storage, so data loaded afterwards does not mix with the old
    /// tree.
    /// </summary>
    private void ClearAllNode()
    {
        _fileFullPath = null;
        _rootNodeItemsListTemp = new()
        {
            new RootNodeListItem
            {
                Name = AppResources.Root, IsFolder = true, Id = settingsService.RootId, ParentId = RootParentId,
                Path = DeviceConstants.SeparatorSymbol, CreatedAt = DateTime.Now
            }
        };
        RootNodeItemsList = new(_rootNodeItemsListTemp);
        _storageManager.ClearRootNodeItems();
    }

    [RelayCommand]
    private async Task SavePDF()
    {
        // A count of zero or one means storage holds at most the root item.
        if (_storageManager.GetAllNodeItems().Count <= 1)
        {
            await ShowMessageAsync(AppResources.NoAnyDataPDF);
            return;
        }

        var userId = settingsService.UserId;
        var user = _storageManager.GetUserById(userId);
        Customer customer = null;
        // The picked customer is reloaded from storage by CustomerId. Without a pick the report
        // gets a null customer.
        if (Customer != null)
        {
            customer = _storageManager.GetCustomerById(Customer.CustomerId);
        }

        var nodes = _storageManager.GetAllNodeItems();
        // Only ticks in the level currently shown are counted.
        var selectedItems = RootNodeItemsList.Where(i => i.IsSelected).ToList();
        if (_isSelectedMode && selectedItems.Count == 0)
        {
            await ShowMessageAsync(AppResources.NoAnySelectedDataPDF);
            return;
        }

        // When nothing is ticked, GetItems returns an empty list and the report uses all nodes
        // instead.
        var items = GetItems(nodes);
        var result = _pdfCreator.CreatePdfReport(selectedItems.HasAny() ? items : nodes, user, customer, Comment,
            _deviceManager.Version);
        // The report gets PdfReportHelper's footer, with the version, in a second pass.
        using (var footed = new MemoryStream())
        {
            PdfReportHelper.AddFooterToDocument(result, footed, _deviceManager.Version?.ToString());
            result = footed.ToArray();
        }

        // Each report overwrites the same file in local app data.
        var documentPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            AppResources.PdfDocument);
        File.WriteAllBytes(documentPath, result);
        if (DeviceInfo.Idiom == DeviceIdiom.Desktop)
        {
            using (MemoryStream stream = new MemoryStream(result))
            {
                await FileSaver.Default.SaveAsync(AppResources.PdfDocument, stream);
            }
        }
        else
        {
            await Microsoft.Maui.ApplicationModel.DataTransfer.Share.RequestAsync(
                new Microsoft.Maui.ApplicationModel.DataTransfer.ShareFileRequest()
                {
                    Title = AppResources.File,
                    File = new Microsoft.Maui.ApplicationModel.DataTransfer.ShareFile(documentPath)
                });
        }
    }

    /// <summary>
    /// For each ticked item's Path, collects the nodes whose Path equals it or starts with it plus
    /// the separator S. For example, "A" matches "A" and "A"+S+"B" but not "AB". Ticking a folder
    /// and one of its subfolders adds the shared nodes once per path.
    /// </summary>
    private List<RootNodeListItem> GetItems(List<RootNodeListItem> nodes)
    {
        var resultList = new List<RootNodeListItem>();
        var selectedItems = RootNodeItemsList.Where(i => i.IsSelected).ToList();
        if (selectedItems.HasAny())
        {
            foreach (var item in selectedItems)
            {
                _listOfPathes.Add(item.Path);
            }
        }

        foreach (var path in _listOfPathes)
        {
            var filteredByPath = nodes.Where(i => i.Path == path || i.Path.StartsWith(path + DeviceConstants.SeparatorSymbol)).ToList();

            resultList.AddRange(filteredByPath);
        }

        // Cleared so the next call starts from the current ticks only.
        _listOfPathes.Clear();
        return resultList;
    }

    [RelayCommand]
    private async Task ShareFile()
    {
        if (_storageManager.GetAllNodeItems().Count <= 1)
        {
            await ShowMessageAsync(AppResources.NoAnyDataToShare);
            return;
        }

        var appDataPath = _fileFullPath;
        if (string.IsNullOrWhiteSpace(_fileFullPath))
        {
            var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // A null Comment becomes empty before conversion.
            if (string.IsNullOrEmpty(Comment))
            {
                Comment = string.Empty;
            }
            
            var nodeAsJson = _storageManager.ConvertNodeListToNodeAsJson(Comment);
            // The overwrite prompt appears only when the generated file already exists. LeftButton
            // stops the share, and any other answer overwrites.
            if (File.Exists(Path.Combine(folderPath, AppResources.NodeItemsAsJson)))
            {
                var isNeedOverwrite = await _alertDialogService.ShowOkCancelPopup(AppResources.Notification,
                    AppResources.FileExistOverwrite,
                    AppResources.Cancel,
                    AppResources.Ok);
                if (isNeedOverwrite == PopupTwiceButtons.LeftButton)
                {
                    return;
                }
            }

            // Carriage returns are dropped so lines in the written file end with a line feed only.
            var data = nodeAsJson.Replace("\r", "");

            appDataPath = Path.Combine(folderPath, AppResources.NodeItemsAsJson);
            File.WriteAllText(appDataPath, data);
        }

        if (DeviceInfo.Idiom == DeviceIdiom.Desktop)
        {
            var result = await File.ReadAllBytesAsync(appDataPath);
            using (MemoryStream stream = new MemoryStream(result))
            {
                await FileSaver.Default.SaveAsync(AppResources.NodeItemsAsJson, stream);
            }
        }
        else
        {
            await Microsoft.Maui.ApplicationModel.DataTransfer.Share.RequestAsync(
                new Microsoft.Maui.ApplicationModel.DataTransfer.ShareFileRequest()
                {
                    Title = AppResources.File,
                    File = new Microsoft.Maui.ApplicationModel.DataTransfer.ShareFile(appDataPath)
                });
        }
    }

    [RelayCommand]
    private async Task GetData()
    {
        if (!_deviceManager.IsDeviceConnected())
        {
            await ShowMessageAsync(AppResources.CanNotFindDevice);
            return;
        }

        if (await _alertDialogService.ShowOkCancelPopup(AppResources.Warning, AppResources.AllDataWillBeDeleted,
                AppResources.Cancel,
                AppResources.Ok) == PopupTwiceButtons.RightButton)
        {
            // The tree is cleared before the request. The loading indicator then stays up until
            // the request or the device events finish or report a failure.
            Device.BeginInvokeOnMainThread(async () =>

            {
                ClearAllNode();

                ShowLoading(AppResources.Getting);

                var result = await _deviceManager.GetDataFromDeviceAsync();
                // The loading indicator is hidden here only on failure. On success it stays up for
                // the event handlers.
                if (!result.IsSuccess)
                {
                    await ShowMessageAsync(result.Message);
                    HideLoading();
                }
            });
        }
    }

    /// <summary>
    /// First stage of a device load. The listing is split into rows by END_OF_LINE, and the rows
    /// containing FileIdentificatorSymbol are requested as files. The listing is kept for the
    /// second stage. With no file rows, the tree is built from the listing alone, the root is
    /// opened and loading ends.
    /// </summary>
    private void DeviceManagerOnDataFromDeviceRecieved(object sender, Response<string> response)
    {
        if (PageName != PageEnum.MeasurementsPage)
        {
            return;
        }

        Device.BeginInvokeOnMainThread(async () =>
        {
            if (response.IsSuccess)
            {
                var fileDetailsPath = new List<string>();
                // Saved for DeviceManagerOnFileDetailsFromDeviceRecieved, which builds the tree
                // only after the file contents arrive.
                _fileAsString = response.Result;
                var fileDetails = _fileAsString.Split(DeviceConstants.Commands.END_OF_LINE, StringSplitOptions.None);

                if (fileDetails.Length > 0)
                    foreach (var row in fileDetails)
                    {
                        if (row.Contains(DeviceConstants.FileIdentificatorSymbol))
                            fileDetailsPath.Add(row);
                    }

                if (fileDetailsPath.HasAny())
                {
                    // When the request succeeds, nothing more happens here, and the file-details
                    // handler finishes the load.
                    var result = await _deviceManager.GetFileDataFromDeviceAsync(fileDetailsPath);

                    if (!result.IsSuccess)
                    {
                        await ShowMessageAsync(result.Message);
                    }
                }
                else
                {
                    await ShowMessageAsync(AppResources.NodeHasNotAnyFiles);
                    _storageManager.CreateTreeFromFile(response.Result, settingsService.RootId, new());
                    // Opens the first working item, which ClearAllNode in GetData left as the
                    // root.
                    TapItem(_rootNodeItemsListTemp[0]);
                    HideLoading();
                }
            }
            else
            {
                HideLoading();
                await ShowMessageAsync(AppResources.SomethingWrong);
            }
        });
    }

    /// <summary>
    /// Second stage of a device load. It empties storage, then builds the tree from the listing
    /// saved by the first stage plus the returned file contents. It then opens the root item and
    /// hides loading, whether the load succeeded or failed.
    /// </summary>
    private void DeviceManagerOnFileDetailsFromDeviceRecieved(object sender, Response<List<string>> response)
    {
        if (PageName != PageEnum.MeasurementsPage)
        {
            return;
        }

        Device.BeginInvokeOnMainThread(async () =>
        {
            _storageManager.ClearRootNodeItems();

            if (response.IsSuccess)
            {
                _storageManager.CreateTreeFromFile(_fileAsString, settingsService.RootId, response.Result);
                TapItem(_rootNodeItemsListTemp[0]);

                await ShowMessageAsync(AppResources.DataReceivedSuccessfully);

                HideLoading();
            }
            else
            {
                await ShowMessageAsync(AppResources.SomethingWrong);
                HideLoading();
            }
        });
    }

    /// <summary>
    /// Removes only the last occurrence of value. For example, "a.b.c" with "." gives "a.bc". When
    /// value is absent, source is returned unchanged.
    /// </summary>
    public string RemoveLast(string source, string value)
    {
        var pos = source.LastIndexOf(value);
        if (pos == -1)
        {
            // Not found
            return source;
        }

        return source.Remove(pos, value.Length);
    }

    /// <summary>
    /// Copies the picked customer's ContactPerson into CustomerName. Customer must be set before
    /// this is called.
    /// </summary>
    public void ChooseCustomer()
    {
        CustomerName = Customer.ContactPerson;
    }
}
