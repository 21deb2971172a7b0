/*
 * A view model that lets the user browse and edit a folder-and-file tree held by the storage
 * manager, fill it from a picked text file or a connected device, share it as a file, and send it
 * back to the device. The folder on screen is tracked by _currentParentId, and its rows are built
 * in _rootNodeItemsListTemp before being copied into the bound RootNodeItemsList. Device work is
 * started by a command and finished in the event handlers subscribed in the constructor, which act
 * only while PageName is BuildPage. Sending takes two steps: SendData sets _isSendMode and formats
 * the device, and the format-completed handler then sends the stored nodes.
 */
using System.Collections.ObjectModel;
using Burkus.Mvvm.Maui;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MasterLink.ApplicationResources;
using MasterLink.Entities.Constants;
using MasterLink.Entities.Enums;
using MasterLink.Entities.Models;
using MasterLink.Entities.Responses;
using MasterLink.Enums;
using MasterLink.Helpers;
using MasterLink.Interfaces;

namespace MasterLink.ViewModels.Flyouts;

public partial class BuildViewModel : BaseViewModel
{
	/// <summary>
	/// ParentId given to the root row. TapItem compares the resolved parent against it to leave out
	/// the ".." row, and the send step drops the node carrying it.
	/// </summary>
	private const string RootParentId = "1";
	/// <summary>
	/// Id of the synthetic ".." row. TapItem treats a tapped item with this Id as a step up rather
	/// than a folder to open.
	/// </summary>
	private const string TwoDotsId = "0";

	/// <summary>
	/// Id of the folder whose contents are shown. AddFile and AddFolder use it as the parent of new
	/// nodes. It stays null until TapItem first sets it.
	/// </summary>
	private string _currentParentId;
	private readonly IAlertDialogService _alertDialogService;
	private readonly IDeviceManager _deviceManager;
	private readonly IStorageManager _storageManager;

	/// <summary>
	/// Working copy of the visible rows. It is edited in place and then copied or sorted into a new
	/// collection for RootNodeItemsList, so the binding receives a new instance.
	/// </summary>
	private ObservableCollection<RootNodeListItem> _rootNodeItemsListTemp;

	/// <summary>
	/// Scratch Id of the node being deleted, shared by RemoveNode and RemoveChildrenItems.
	/// </summary>
	private string _currentId;
	/// <summary>
	/// Full path of the file loaded by OpenFile. When it is set, ShareFile shares that file
	/// directly. ClearAllNode resets it.
	/// </summary>
	private string _fileFullPath;
	/// <summary>
	/// Set by SendData just before formatting, so that DeviceManagerOnDeviceFormated goes on to
	/// send. It is cleared when the format call fails or once sending starts.
	/// </summary>
	private bool _isSendMode;

	#region Properties

	[ObservableProperty]
	private ObservableCollection<RootNodeListItem> _rootNodeItemsList;

	[ObservableProperty]
	private string _currentPath;

	[ObservableProperty]
	private bool _isActionButtonVisible;

	[ObservableProperty]
	private bool _isFloatingMenuVisible;

	#endregion

	#region Construct

	public BuildViewModel(INavigationService navigationService, ISettingsService settingsService,
		IDeviceManager deviceManager, IStorageManager storageManager, IAlertDialogService alertDialogService) :
		base(navigationService, settingsService)
	{
		_deviceManager = deviceManager;
		_storageManager = storageManager;
		_alertDialogService = alertDialogService;

		// The handlers fire for every device operation, so each one first checks PageName to
		// ignore events while another page is active.
		_deviceManager.DeviceFormated += DeviceManagerOnDeviceFormated;
		_deviceManager.DataFromDeviceRecieved += DeviceManagerOnDataFromDeviceRecieved;
		_deviceManager.DataToDeviceSent += DeviceManagerOnDataToDeviceSent;

		_rootNodeItemsListTemp = new();
	}

	public override void ViewAppeared()
	{
		_rootNodeItemsListTemp = new ObservableCollection<RootNodeListItem>()
		{
			new RootNodeListItem()
			{
				Name = AppResources.Root, IsFolder = true, Id = settingsService.RootId, ParentId = RootParentId,
				Path = DeviceConstants.SeparatorSymbol, CreatedAt = DateTime.Now
			}
		};
		RootNodeItemsList = new(_rootNodeItemsListTemp.ToArray());
		// Setting PageName to BuildPage is what lets the device event handlers act.
		PageName = PageEnum.BuildPage;
		DeviceName = settingsService.DeviceName;
		UserName = settingsService.UserName;

		_rootNodeItemsListTemp = new ObservableCollection<RootNodeListItem>()
		{
			new RootNodeListItem()
			{
				Name = AppResources.Root, IsFolder = true, Id = settingsService.RootId, ParentId = RootParentId,
				Path = DeviceConstants.SeparatorSymbol, CreatedAt = DateTime.Now
			}
		};
		RootNodeItemsList = new(_rootNodeItemsListTemp.ToArray());

		base.ViewAppeared();
	}

	#endregion

	#region Commands

	[RelayCommand]
	private void TapItem(RootNodeListItem item)
	{
		// Plain files are ignored. Only folders and the ".." row navigate.
		if (!item.IsFolder && !item.IsDots) return;

		// With nothing in storage, the tapped row is stored as the root of an empty tree, so the
		// lookups below can find it.
		if(!_storageManager.GetAllNodeItems().HasAny() && !item.IsDots)
		{
			_storageManager.CreateEmptyTree(item);
			_currentParentId = item.Id;
		}

		RootNodeItemsList = _rootNodeItemsListTemp = new();

		var items = new List<RootNodeListItem>();
		string twoDotsParentId = null;
		// The ".." row's ParentId holds the folder being left (set when the row was built). From
		// it, storage resolves the parent to return to and that parent's contents. The path shown
		// comes from the first returned item's ParentPath.
		if (item.Id.Equals(TwoDotsId))
		{
			twoDotsParentId = _storageManager.FindNodeItemByParentId(item.ParentId);
			items = _storageManager.GetItemsByParentParentId(item.ParentId);
			CurrentPath = items[0].ParentPath;
		}
		else
		{
			items = _storageManager.GetItemsByParentId(item.Id);
			CurrentPath = item.Path;
		}

		// twoDotsParentId stays null when opening a folder, so a ".." row is always added then.
		// Example: tapping the root row gives null ≠ "1", so ".." is added with ParentId equal to
		// RootId. The row is left out only when going up resolves to RootParentId.
		if (twoDotsParentId != RootParentId)
		{
			var twoDotsItem = new RootNodeListItem()
			{
				Name = AppResources.TwoDots, IsFolder = false, IsDots = true, Id = TwoDotsId, CreatedAt = DateTime.Now.AddDays(-5),
				ParentId = item.Id.Equals(TwoDotsId) ? twoDotsParentId : item.Id, 
			};

			_currentParentId = item.Id.Equals(TwoDotsId) ? twoDotsParentId : item.Id;
			_rootNodeItemsListTemp.Add(twoDotsItem);
		}
		else
		{
			_currentParentId = item.Id;
		}


		// Only the folder's own items are sorted. The ".." row was added first and stays on top.
		_rootNodeItemsListTemp.AddRange(items.OrderBy(i => i.CreatedAt).ToObservableCollection());

		// The action button shows exactly when a ".." row exists, that is, inside a folder. Hiding
		// the button also closes the floating menu.
		IsActionButtonVisible = _rootNodeItemsListTemp.FirstOrDefault(i => i.IsDots) is not null;
		if (!IsActionButtonVisible) IsFloatingMenuVisible = false;

		RootNodeItemsList = new(_rootNodeItemsListTemp.ToArray());
	}

	[RelayCommand]

	private async Task AddFile()
	{
		var currentFolderItems = _storageManager.GetItemsByParentId(_currentParentId);
		var currentfolder = _storageManager.GetItemById(_currentParentId);

		// The sibling names are joined with commas and given to the popup, which uses them to
		// reject a name already in use. An empty folder gives an empty string.
		var allCurrentNodeNames = GetNamesFromList(currentFolderItems);
		var file = await _alertDialogService.ShowInputPopup(AppResources.InputFileName, ValidationResources.ValidFileName,
			ValidationResources.NameIsUse, AppResources.Ok, allCurrentNodeNames);
		// A cancelled or blank entry returns without touching storage or the list.
		if (string.IsNullOrWhiteSpace(file)) return;

		// FileIdentificatorSymbol is appended only to the path part. Name keeps just the trimmed
		// input.
		var fileName = file.Trim() + DeviceConstants.FileIdentificatorSymbol;

		// The root's Path is the separator alone, so no second separator is inserted there. At
		// root the result is the separator followed by the name; elsewhere it is the parent path,
		// the separator and the name.
		var newNodeItem = new RootNodeListItem()
		{
			ParentPath = currentfolder.Path,
			Path = currentfolder.Path.Equals(DeviceConstants.SeparatorSymbol) ? currentfolder.Path + fileName.Trim() :
				currentfolder.Path + DeviceConstants.SeparatorSymbol + fileName.Trim(),
			Name = file.Trim(),
			IsFolder = false,
			FileDetails = string.Empty,
			Id = Guid.NewGuid().ToString(),
			ParentId = _currentParentId,
			CreatedAt = DateTime.Now,
		};

		// The node is written to storage first, then shown. The shown list is a sorted copy, while
		// _rootNodeItemsListTemp keeps insertion order.
		_storageManager.WriteNodeItem(newNodeItem);

		_rootNodeItemsListTemp.Add(newNodeItem);
		RootNodeItemsList = _rootNodeItemsListTemp.OrderBy(i => i.CreatedAt).ToObservableCollection();
	}

	[RelayCommand]
	private async Task AddFolder()
	{
		var currentFolderItems = _storageManager.GetItemsByParentId(_currentParentId);
		var currentfolder = _storageManager.GetItemById(_currentParentId);

		var allCurrentNodeNames = GetNamesFromList(currentFolderItems);
		var folder = await _alertDialogService.ShowInputPopup(AppResources.InputFolderName, ValidationResources.ValidFolderName,
			ValidationResources.NameIsUse, AppResources.Ok, allCurrentNodeNames);
		if (string.IsNullOrWhiteSpace(folder)) return;

		// Built the same way as a file node, but with IsFolder set and no file identifier on the
		// path.
		var newNodeItem = new RootNodeListItem()
		{
			Name = folder.Trim(),
			IsFolder = true,
			Id = Guid.NewGuid().ToString(),
			ParentId = _currentParentId,
			ParentPath = currentfolder.Path,
			CreatedAt = DateTime.Now,
			Path = currentfolder.Path.Equals(DeviceConstants.SeparatorSymbol) ? currentfolder.Path + folder.Trim() :
				currentfolder.Path + DeviceConstants.SeparatorSymbol + folder.Trim(),
		};

		_storageManager.WriteNodeItem(newNodeItem);

		_rootNodeItemsListTemp.Add(newNodeItem);
		RootNodeItemsList = _rootNodeItemsListTemp.OrderBy(i => i.CreatedAt).ToObservableCollection();
	}

	[RelayCommand]
	private async Task OpenFile()
	{
		var result = await _alertDialogService.ShowOkCancelPopup(AppResources.Warning, AppResources.AllDataWillBeDeleted,
			AppResources.Cancel, AppResources.Ok);

		// Buttons are passed as Cancel then Ok, so RightButton means the user confirmed.
		if (result == PopupTwiceButtons.RightButton)
		{
			if (!IsActionButtonVisible) IsFloatingMenuVisible = false;

			// ClearAllNode runs before the picker opens. Cancelling the picker therefore leaves
			// storage empty and only the root row shown.
			Device.BeginInvokeOnMainThread(async () =>
			{
				ClearAllNode();

				// These per-platform types limit the picker to plain text files.
				var customFileType = new FilePickerFileType(
					new Dictionary<DevicePlatform, IEnumerable<string>>
					{
						{ DevicePlatform.iOS, new[] { "public.text" } },
						{ DevicePlatform.Android, new[] { "text/plain" } },
						{ DevicePlatform.WinUI, new[] { ".txt" } },
					});

				var options = new PickOptions
				{
					PickerTitle = AppResources.PleaseSelectFile,
					FileTypes = customFileType
				};

				try
				{
					var fileResult = await FilePicker.PickAsync(options);
					if (fileResult != null)
					{
						var fileData = File.ReadAllText(fileResult.FullPath);
						// The path is remembered so that ShareFile can share this file as it is.
						_fileFullPath = fileResult.FullPath;

						if (!string.IsNullOrWhiteSpace(fileData))
						{
							// The tree is rebuilt under RootId from the file text. The displayed
							// list stays at the single root row left by ClearAllNode.
							_storageManager.CreateTreeFromFile(fileData, settingsService.RootId, new List<string>());
							await ShowMessageAsync(AppResources.FileLoadedSuccessfully);
						}
						else
						{
							await ShowMessageAsync(AppResources.FileDamaged);
						}
					}
				}
				catch (Exception e)
				{
					Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
					await ShowMessageAsync(AppResources.SomethingWrong);

					var nodeList = _storageManager.CreateEmptyTree(new RootNodeListItem()
					{
						Name = AppResources.Root, IsFolder = true, Id = settingsService.RootId,
						ParentId = RootParentId,
						Path = DeviceConstants.SeparatorSymbol, CreatedAt = DateTime.Now
					});

					IsActionButtonVisible = nodeList.FirstOrDefault(i => i.IsDots) is not null;
					RootNodeItemsList = nodeList.OrderBy(i => i.CreatedAt).ToObservableCollection();
				}

			});
		}
	}

	[RelayCommand]
	private void ShowFloatingMenu()
	{
		IsFloatingMenuVisible = !IsFloatingMenuVisible;
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Collects each node's Name in list order and joins them with commas.
	/// </summary>
	private string GetNamesFromList(List<RootNodeListItem> currentFolderItems)
	{
		List<string> nodeList = new List<string>();

		foreach (var item in currentFolderItems)
		{
			nodeList.Add(item.Name);
		}

		return string.Join(",", nodeList.ToArray());
	}

	[RelayCommand]
	private async Task GetData()
	{
		// The connection is checked before the confirmation prompt, so nothing is cleared when no
		// device is found.
		if (!_deviceManager.IsDeviceConnected())
		{
			await ShowMessageAsync(AppResources.CanNotFindDevice);
			return;
		}

		var result = await _alertDialogService.ShowOkCancelPopup(AppResources.Warning, AppResources.AllDataWillBeDeleted,
			AppResources.Cancel, AppResources.Ok);

		if (result == PopupTwiceButtons.RightButton)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				ClearAllNode();

				ShowLoading(AppResources.Getting);

				// Only a failed request is handled here. On success, loading is hidden and the
				// tree is built in DeviceManagerOnDataFromDeviceRecieved.
				var response = await _deviceManager.GetDataFromDeviceAsync();

				if (!response.IsSuccess)
				{
					await ShowMessageAsync(response.Message);
					HideLoading();
				}
			});
		}
	}

	#endregion

	#region Device Events

	private void DeviceManagerOnDataFromDeviceRecieved(object sender, Response<string> response)
	{
		if (PageName != PageEnum.BuildPage) return;

		Device.BeginInvokeOnMainThread(async () =>
		{
			if (response.IsSuccess)
			{
				// The tree is built from the received text only on success. Loading is hidden and
				// a message is shown either way.
				_storageManager.CreateTreeFromFile(response.Result, settingsService.RootId, new List<string>());
			}

			HideLoading();

			await ShowMessageAsync(response.IsSuccess ? AppResources.DataReceivedSuccessfully : AppResources.SomethingWrong);
		});
	}

	[RelayCommand]
	private async Task ShareFile()
	{
		// A count of one or less means at most the root node exists, so there is nothing to share.
		if (_storageManager.GetAllNodeItems().Count <= 1)
		{
			await ShowMessageAsync(AppResources.NoAnyDataToShare);
			return;
		}

		// A loaded file is shared as it is. Otherwise the stored tree is converted to text and
		// written under LocalApplicationData with the NodeItems resource name. If that file
		// already exists, choosing Cancel aborts before it is overwritten.
		var sharingFilePath = _fileFullPath;
		if (string.IsNullOrWhiteSpace(_fileFullPath))
		{
			var exDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			var nodeAsString = _storageManager.ConvertNodeListToNodeAsStrings();

			if (File.Exists(Path.Combine(exDataPath, AppResources.NodeItems)))
			{
				var result = await _alertDialogService.ShowOkCancelPopup(AppResources.Notification,
					AppResources.FileExistOverwrite, AppResources.Cancel, AppResources.Ok);
				if (result == PopupTwiceButtons.LeftButton) return;
			}

			sharingFilePath = Path.Combine(exDataPath, AppResources.NodeItems);
			File.WriteAllText(sharingFilePath, nodeAsString);
		}

		await Share.RequestAsync(new ShareFileRequest
		{
			Title = AppResources.File,
			File = new ShareFile(sharingFilePath)
		});
	}

	[RelayCommand]
	private async Task SendData()
	{
		if (!_deviceManager.IsDeviceConnected())
		{
			await ShowMessageAsync(AppResources.CanNotFindDevice);
			return;
		}

		// As in ShareFile, a tree of only the root has nothing to send.
		if (_storageManager.GetAllNodeItems().Count <= 1)
		{
			await ShowMessageAsync(AppResources.NoAnyDataToSend);
			return;
		}

		var result = await _alertDialogService.ShowOkCancelPopup(AppResources.Warning, AppResources.AllDataWillBeDeletedInInstrument,
			AppResources.Cancel, AppResources.Ok);

		if (result == PopupTwiceButtons.RightButton)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				ShowLoading(AppResources.Formatting);

				_isSendMode = true;
				// Only a failed format is handled here. On success, DeviceManagerOnDeviceFormated
				// performs the actual send.
				var formatResponce = await _deviceManager.FormatDeviceAsync();

				if (!formatResponce.IsSuccess)
				{
					_isSendMode = false;
					await ShowMessageAsync(formatResponce.Message);
					HideLoading();
				}
			});
		}
	}

	private void DeviceManagerOnDataToDeviceSent(object sender, Response<string> response)
	{
		if (PageName != PageEnum.BuildPage) return;

		Device.BeginInvokeOnMainThread(async () =>
		{
			// Ends the send started from DeviceManagerOnDeviceFormated. It shows the device's
			// message when the send fails.
			HideLoading();
			await ShowMessageAsync(response.IsSuccess ? AppResources.DataSentSuccessfully : response.Message);
		});
	}

	[RelayCommand]
	private async Task ClearNode()
	{
		var result = await _alertDialogService.ShowOkCancelPopup(AppResources.Warning, AppResources.LocalNodeWillRemove,
			AppResources.Cancel, AppResources.Ok);
		if (result == PopupTwiceButtons.RightButton)
		{
			// ClearAllNode is queued to the main thread. The message below is awaited without
			// waiting for that work to finish.
			Device.BeginInvokeOnMainThread(ClearAllNode);
			await ShowMessageAsync(AppResources.RemoveLocalNodeTreeMessage);
		}
	}

	[RelayCommand]
	private async Task ClearData()
	{
		if (!_deviceManager.IsDeviceConnected())
		{
			await ShowMessageAsync(AppResources.CanNotFindDevice);
			return;
		}

		var result = await _alertDialogService.ShowOkCancelPopup(AppResources.Notification, AppResources.WantFormatDevice, AppResources.Cancel, AppResources.Ok);
		if (result == PopupTwiceButtons.RightButton)
		{
			// Loading is shown before the queued format call. DeviceManagerOnDeviceFormated hides
			// it when the format completes, and the failure path below hides it otherwise.
			ShowLoading(AppResources.Formatting);

			Device.BeginInvokeOnMainThread(async () =>
			{
				var formatResponce = await _deviceManager.FormatDeviceAsync();

				if (!formatResponce.IsSuccess)
				{
					await ShowMessageAsync(formatResponce.Message);
					HideLoading();
				}
			});
		}
	}

	private void DeviceManagerOnDeviceFormated(object sender, Response<string> response)
	{
		if (PageName != PageEnum.BuildPage) return;

		Device.BeginInvokeOnMainThread(async () =>
		{
			HideLoading();
			await ShowMessageAsync(response.IsSuccess ?
				AppResources.DeviceFormatSuccessfully : AppResources.SomethingWrong);
			// The follow-up send runs only when SendData started this format. ClearData formats
			// without setting the flag.
			if (_isSendMode)
			{
				ShowLoading(AppResources.Sending);

				var rootNodes = _storageManager.GetAllNodeItems();

				// The flag is cleared before sending, so a later format started by ClearData does
				// not send again.
				_isSendMode = false;
				// The first node whose ParentId is RootParentId, the root row, is dropped from the
				// list before sending.
				var nodeToRemove = rootNodes.FirstOrDefault(i => i.ParentId == RootParentId);
				if (nodeToRemove is not null) rootNodes.Remove(nodeToRemove);
				await _deviceManager.SendDataToDeviceAsync(rootNodes);
			}
		});
	}

	#endregion

	#region File system event

	[RelayCommand]
	private async Task RemoveNode(RootNodeListItem node)
	{
		var result = await _alertDialogService.ShowOkCancelPopup(AppResources.Warning, AppResources.WantDeleteNode,
			AppResources.Cancel, AppResources.Ok);
		if (result == PopupTwiceButtons.RightButton)
		{
			// The node is removed from storage, and then its descendants are removed recursively.
			// After that the parent's remaining items are reloaded.
			_currentId = node.Id;
			var parentId = node.ParentId;
			_storageManager.RemoveNodeItem(node);

			RemoveChildrenItems(_storageManager.GetAllNodeItems(), _currentId);
			
			var items = _storageManager.GetItemsByParentId(parentId);

			_rootNodeItemsListTemp = new();

			// After a removal a ".." row is always added. Its ParentId is the removed node's
			// parent, so TapItem can step up from it.
			var twoDotsItem = new RootNodeListItem()
			{
				Name = AppResources.TwoDots, IsFolder = false, IsDots = true, Id = TwoDotsId, 
				CreatedAt = DateTime.Now.AddDays(-5) 
			};

			twoDotsItem.ParentId = parentId;
			_rootNodeItemsListTemp.Add(twoDotsItem);

			_rootNodeItemsListTemp.AddRange(items);

			var rootNodesRemove = new ObservableCollection<RootNodeListItem>(_rootNodeItemsListTemp
				.ToObservableCollection().OrderBy(i => i.CreatedAt));

			// The new rows are assigned on the main thread as a sorted copy.
			// _rootNodeItemsListTemp keeps the unsorted working copy.
			Device.BeginInvokeOnMainThread(() => { RootNodeItemsList = new(rootNodesRemove); });
		}
	}

	/// <summary>
	/// Depth-first removal. Each item whose ParentId matches is removed, then its own children are
	/// searched in a fresh GetAllNodeItems result. The Id goes down as an argument, so a deeper
	/// call overwriting _currentId does not change the caller's nodeId.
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

	/// <summary>
	/// The view is reset to a single root before storage is cleared, with no action button and no
	/// loaded file to share. Storage is left empty until TapItem seeds it again.
	/// </summary>
	private void ClearAllNode()
	{
		IsActionButtonVisible = IsFloatingMenuVisible = false;
		_fileFullPath = null;
		_rootNodeItemsListTemp = new ObservableCollection<RootNodeListItem>()
		{
			new RootNodeListItem()
			{
				Name = AppResources.Root, IsFolder = true, Id = settingsService.RootId, ParentId = RootParentId,
				Path = DeviceConstants.SeparatorSymbol, CreatedAt = DateTime.Now
			}
		};
		RootNodeItemsList = new(_rootNodeItemsListTemp.ToArray());

		_storageManager.ClearRootNodeItems();
	}

	#endregion
}
