/*
 * Keeps a Realm-backed store of a path tree of RootNodeListItem records, plus Customer and User
 * records. CreateTreeFromFile parses newline-separated path commands into one node per path
 * segment, linking each node to its parent by Id and path and attaching details text matched by
 * "Filename :" lines. The export methods turn the stored nodes back into command text or JSON,
 * leaving out the root. All reads and writes go through the single Realm instance opened in the
 * constructor, so this object must be used on the thread that created it.
 */
using System.Collections.ObjectModel;
using MasterLink.ApplicationResources;
using MasterLink.Entities.Constants;
using MasterLink.Entities.Models;
using MasterLink.Interfaces;
using Newtonsoft.Json;
using Realms;

namespace MasterLink.Managers;

public class StorageManager : IStorageManager
{
    #region Private Members

    /// <summary>
    /// ParentId given to the root node; both export methods use it to leave the root out.
    /// </summary>
    private const string RootParentId = "1";

    private Realm _realmDB;

    #endregion

    #region Constructors

    public StorageManager()
    {
        // Opens the default Realm at schema version 6; the migration callback changes no data and
        // throws only when the stored version is above 6.
        RealmConfiguration config = new RealmConfiguration()
        {
            SchemaVersion = 6, MigrationCallback = (migration, oldSchemaVersion) =>
            {
                if (oldSchemaVersion > 6)
                {
                    throw new Exception($"SchemaVersion of {oldSchemaVersion} is unknown");
                }
            }
        };
        this._realmDB = Realm.GetInstance(config);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Runs two queries, one for existence and one for the item; when nothing matches, Item2 is a
    /// new unmanaged empty item, so callers must test Item1 before using Item2.
    /// </summary>
    public Tuple<bool, RootNodeListItem> IsNodeItemExistAndGet(string path)
    {
        var isNodeItemExist =  _realmDB.All<RootNodeListItem>().Any(i => i.Path == path);
        var entity = _realmDB.All<RootNodeListItem>()
            .FirstOrDefault(i => i.Path == path) ?? new RootNodeListItem();
        return new Tuple<bool, RootNodeListItem>(isNodeItemExist, entity);
    }
    
    /// <summary>
    /// Returns null when no node has this exact path.
    /// </summary>
    public RootNodeListItem GetNodeItemByPath(string path) =>
        _realmDB.All<RootNodeListItem>().FirstOrDefault(i => i.Path == path);

    public void CreateTreeFromFile(string fileAsString, string rootId, List<string> detailsFiles)
    {
        // Removes every occurrence of the terminator, not only the one at the end; the longer form
        // with the default file path is tested first so that its separator and path go too.
        if (fileAsString.EndsWith(DeviceConstants.SeparatorSymbol + DeviceConstants.DefaultFilePath +
                                  DeviceConstants.Commands.END_OF_LINE + DeviceConstants.Commands.END_OF_COMMAND))
        {
            fileAsString = fileAsString.Replace(
                DeviceConstants.SeparatorSymbol + DeviceConstants.DefaultFilePath +
                DeviceConstants.Commands.END_OF_LINE + DeviceConstants.Commands.END_OF_COMMAND, "");
        }
        else
        {
            fileAsString = fileAsString
                .Replace(DeviceConstants.Commands.END_OF_LINE + DeviceConstants.Commands.END_OF_COMMAND, "");
        }

        // The root is looked up by Id; a new root gets the bare separator as its path, which the
        // top-level nodes below use as their ParentPath.
        var rootIsExist = _realmDB.All<RootNodeListItem>().Any(i => i.Id == rootId);

        var rootItem = new RootNodeListItem();

        if (!rootIsExist)
        {
            rootItem = new RootNodeListItem()
            {
                Path = DeviceConstants.SeparatorSymbol, 
                Name = AppResources.Root, IsFolder = true, Id = rootId, ParentId = RootParentId, CreatedAt = DateTime.Now
            };
            _realmDB.Write(() => _realmDB.Add(rootItem));
        }
        else
        {
            rootItem = _realmDB.All<RootNodeListItem>()
                .FirstOrDefault(m => m.Id == rootId);
        }

        // Each piece is one path command; a trailing END_OF_LINE leaves an empty last piece, which
        // is dropped next (only one such piece).
        var splitedCommandString = fileAsString.Split(new string[] { DeviceConstants.Commands.END_OF_LINE }, StringSplitOptions.None);

        if (string.IsNullOrWhiteSpace(splitedCommandString.Last()))
        {
            splitedCommandString = splitedCommandString.Take(splitedCommandString.Length - 1).ToArray();
        }

        foreach (var currentCommandNode in splitedCommandString)
        {
            // Convert.ToChar throws unless SeparatorSymbol is exactly one character. When a line
            // starts with the separator, segment 0 is empty, so the loop starts at 1.
            var splitedItemPath = currentCommandNode.Split(Convert.ToChar(DeviceConstants.SeparatorSymbol));
            for (int i = 1; i < splitedItemPath.Length; i++)
            {
                string fileDetails = string.Empty;
                // Top-level segments hang from the root; their path is the separator plus the
                // segment, with no lookup of a parent.
                if (i == 1)
                {
                    var nodeItemIsExist = IsNodeItemExistAndGet(DeviceConstants.SeparatorSymbol + splitedItemPath[1]);
                    if (!nodeItemIsExist.Item1)
                    {
                        var nodeName = splitedItemPath[i].Split(Convert.ToChar(DeviceConstants.SeparatorSymbol))
                            .Last();

                        // A segment ending in FileIdentificatorSymbol marks a file: the symbol is
                        // dropped from the display name but kept in the path, and IsFolder becomes
                        // false.
                        if (splitedItemPath[i].EndsWith(DeviceConstants.FileIdentificatorSymbol))
                        {
                            nodeName = nodeName.Remove(nodeName.Length - 1);
                        }

                        var nodeItem = new RootNodeListItem()
                        {
                            Path = DeviceConstants.SeparatorSymbol + splitedItemPath[i],
                            ParentPath = rootItem.Path,
                            Id = Guid.NewGuid().ToString(),
                            ParentId = rootItem.Id,
                            FileDetails = string.Empty,
                            Name = nodeName,
                            IsFolder = !splitedItemPath[i].Contains(DeviceConstants.FileIdentificatorSymbol),
                            CreatedAt = DateTime.Now
                        };

                        FillingFileDetailsToNode(nodeItem, detailsFiles);

                        _realmDB.Write(() => _realmDB.Add(nodeItem));
                    }
                }
                else
                {
                    var nodeName = splitedItemPath[i].Split(Convert.ToChar(DeviceConstants.SeparatorSymbol)).Last();

                    if (splitedItemPath[i].EndsWith(DeviceConstants.FileIdentificatorSymbol))
                    {
                        nodeName = nodeName.Remove(nodeName.Length - 1);
                    }

                    // For segments ["", "a", "b"] at i = 2, newPath joins the first three as
                    // separator a separator b and parentOfNewPath joins the first two as separator
                    // a. This matches the top-level path only because segment 0 is empty.
                    List<string> newPaths = new List<string>(splitedItemPath);
                    var generatePath = newPaths.Take(i + 1);
                    var parentPath = newPaths.Take(i);
                    var newPath = String.Join(DeviceConstants.SeparatorSymbol, generatePath.ToArray());
                    var parentOfNewPath = String.Join(DeviceConstants.SeparatorSymbol, parentPath.ToArray());

                    var nodeItemIsExist = IsNodeItemExistAndGet(newPath);
                    if (!nodeItemIsExist.Item1)
                    {
                        // The parent was added at the previous i of this same line or already
                        // existed, so the lookup finds it; a null here would throw on
                        // parentNodeItem.Path.
                        var parentNodeItem = GetNodeItemByPath(parentOfNewPath);
                        var nodeItem = new RootNodeListItem()
                        {
                            Path = parentNodeItem.Path + DeviceConstants.SeparatorSymbol + splitedItemPath[i],
                            ParentPath = parentNodeItem.Path,
                            Id = Guid.NewGuid().ToString(),
                            ParentId = parentNodeItem.Id,
                            Name = nodeName,
                            FileDetails = string.Empty,
                            IsFolder = !splitedItemPath[i].Contains(DeviceConstants.FileIdentificatorSymbol),
                            CreatedAt = DateTime.Now
                        };
                        
                        FillingFileDetailsToNode(nodeItem, detailsFiles);
                        // Takes the first CRLF line starting with "Function :" and keeps the
                        // trimmed text after its last colon, so "Function : Reset" gives "Reset";
                        // with no such line the result is null.
                        nodeItem.FunctionName = nodeItem.FileDetails
                            .Split(new string[] { "\r\n" }, StringSplitOptions.None)
                            ?.FirstOrDefault(x => x.StartsWith("Function :"))
                            ?.Split(':')
                            ?.LastOrDefault()
                            ?.Trim();
                        _realmDB.Write(() => _realmDB.Add(nodeItem));
                    }
                    else
                    {
                        // The details file for an existing node is found as for a new one.
                        var detailsNode = new RootNodeListItem { Path = nodeItemIsExist.Item2.Path, FileDetails = string.Empty };
                        FillingFileDetailsToNode(detailsNode, detailsFiles);
                        fileDetails = detailsNode.FileDetails;
                        // Read as for FunctionName; the details update runs only when this
                        // Filename value equals the stored path exactly.
                        var filePath = fileDetails.Split(new string[] { "\r\n" }, StringSplitOptions.None)
                            ?.FirstOrDefault(x => x.StartsWith("Filename :"))
                            ?.Split(':')
                            ?.LastOrDefault()
                            ?.Trim();

                        if (filePath != null && filePath.Equals(nodeItemIsExist.Item2.Path))
                        {
                            // The first transaction sets FunctionName and the second replaces
                            // FileDetails with the trimmed text from CorrectionFileDetails; both
                            // need a write transaction because the node is managed by Realm.
                            _realmDB.Write(() =>
                            {
                                var rootNodeItem = nodeItemIsExist.Item2;
                                rootNodeItem.FunctionName =  fileDetails.Split(new string[] { "\r\n" }, StringSplitOptions.None)
                                    ?.FirstOrDefault(x => x.StartsWith("Function :"))
                                    ?.Split(':')
                                    ?.LastOrDefault()
                                    ?.Trim();
                                return rootNodeItem.FunctionName;
                            });

                            _realmDB.Write(() => nodeItemIsExist.Item2.FileDetails = CorrectionFileDetails(fileDetails));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Checks every details file and does not stop at a match, so when several match, the last one
    /// wins. The node keeps its raw text, line endings included; with no match, FileDetails is left
    /// as it was.
    /// </summary>
    private void FillingFileDetailsToNode(RootNodeListItem nodeItem, List<string> detailsFiles)
    {
        for (int i = 0; i < detailsFiles.Count; i++)
        {
            var detailsFileLines =  detailsFiles[i].Split(new string[] { "\n" }, StringSplitOptions.None);
            var detailsFileLinesTrim = new List<string>();
            if (detailsFileLines != null)
            {
                // Only the first line is checked for a carriage return; if it has one, the file is
                // taken as CRLF and every line is trimmed.
                if (detailsFileLines[0].EndsWith("\r"))
                {
                    foreach (var detailsFileLine in detailsFileLines.ToList())
                    {
                        detailsFileLinesTrim.Add(detailsFileLine.TrimEnd('\r'));
                    }
                }
                else
                {
                    detailsFileLinesTrim = detailsFileLines.ToList();
                }

                // All "Filename :" lines are joined, and the value is taken from the text after
                // the first ": ".
                var fileName = string.Join("\n", detailsFileLinesTrim.Where(x => x.StartsWith("Filename :")));

                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    var splitedFileName = fileName.Split(new string[] { ": " }, StringSplitOptions.None);
                    if (splitedFileName.Length > 1 && !string.IsNullOrEmpty(splitedFileName[1]))
                    {
                        // A value that contains an underscore must equal the node path as is. A
                        // value without one matches the node path that is the value plus "_".
                        if (splitedFileName[1].Contains("_"))
                        {
                            if (nodeItem.Path.Equals(splitedFileName[1].Trim()))
                            {
                                nodeItem.FileDetails = detailsFiles[i];
                            }
                        }
                        else
                        {
                            if (nodeItem.Path.Equals(splitedFileName[1].Trim() + "_"))
                            {
                                nodeItem.FileDetails = detailsFiles[i];
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Drops the first two and last two END_OF_LINE-separated pieces and ends each kept piece with
    /// END_OF_LINE; six pieces p0..p5 give p2, p3, and fewer than five give an empty string.
    /// </summary>
    string CorrectionFileDetails(string fileDetails)
    {
        var result = string.Empty;
        var splitedFileDetails = fileDetails.Split(new string[] { DeviceConstants.Commands.END_OF_LINE }, StringSplitOptions.None);
        if (splitedFileDetails.Length > 0)
        {
            for (int i = 2; i < splitedFileDetails.Length - 2; i++)
            {
                result += splitedFileDetails[i] + DeviceConstants.Commands.END_OF_LINE;
            }
        }

        return result;
    }

    /// <summary>
    /// Deletes every node, the root included, in one transaction.
    /// </summary>
    public void ClearRootNodeItems()
    {
        using (var transaction = _realmDB.BeginWrite())
        {
            _realmDB.RemoveAll<RootNodeListItem>();
            transaction.Commit();
        }
    }

    /// <summary>
    /// Persists the given root and returns it as the only element of a new collection.
    /// </summary>
    public ObservableCollection<RootNodeListItem> CreateEmptyTree(RootNodeListItem rootItem)
    {
        ObservableCollection<RootNodeListItem> emptyRootNode = new ObservableCollection<RootNodeListItem>();
        _realmDB.Write(() => _realmDB.Add(rootItem));
        emptyRootNode.Add(rootItem);

        return emptyRootNode;
    }

    /// <summary>
    /// Finds the item by primary key and returns every item that shares its ParentId, the item
    /// itself included; an unknown key makes item null and the query throws.
    /// </summary>
    public List<RootNodeListItem> GetItemsByParentParentId(string parentId)
    {
        var item = _realmDB.Find<RootNodeListItem>(parentId);

        return _realmDB.All<RootNodeListItem>().Where(t => t.ParentId == item.ParentId).ToList();
    }

    public List<RootNodeListItem> GetItemsByParentId(string itemId) =>
        _realmDB.All<RootNodeListItem>().Where(t => t.ParentId == itemId).ToList();

    public List<RootNodeListItem> GetItemsById(string itemId) =>
        _realmDB.All<RootNodeListItem>().Where(t => t.Id == itemId).ToList();

    public RootNodeListItem GetItemById(string itemId) =>
        _realmDB.All<RootNodeListItem>().FirstOrDefault(t => t.Id == itemId);


    public RootNodeListItem GetItemByPath(string path) =>
        _realmDB.All<RootNodeListItem>().FirstOrDefault(t => t.Path == path);


    /// <summary>
    /// Emits each non-root path followed by END_OF_LINE, then END_OF_COMMAND. This is the shape
    /// CreateTreeFromFile strips and splits, in Realm's default order.
    /// </summary>
    public string ConvertNodeListToNodeAsStrings()
    {
        var allNodes = GetAllNodeItems();
        string result = string.Empty;
        allNodes.RemoveAll(item => item.ParentId == RootParentId);

        foreach (var nodeItem in allNodes)
        {
            result += nodeItem.Path + DeviceConstants.Commands.END_OF_LINE;
        }

        result += DeviceConstants.Commands.END_OF_COMMAND;

        return result;
    }
    /// <summary>
    /// Orders by CreatedAt so parents, added before their children during parsing, come first; each
    /// node becomes a MemNode holding its path and raw FileDetails.
    /// </summary>
    public string ConvertNodeListToNodeAsJson(string comment)
    {
        var allNodes = GetAllNodeItems().OrderBy(i => i.CreatedAt).ToList();
        allNodes.RemoveAll(item => item.ParentId == RootParentId);

        ExportNodeInfo exportNodeInfo = new ExportNodeInfo()
        {
            Comment = comment,
            MemNodes = new List<MemNode>()
        };
        foreach (var nodeItem in allNodes)
        {
            MemNode memNode = new MemNode()
            {
                MemPath = nodeItem.Path,
                MemData = nodeItem.FileDetails
            };
            exportNodeInfo.MemNodes.Add(memNode);
        }

        return JsonConvert.SerializeObject(exportNodeInfo);
    }

    /// <summary>
    /// Loads all users into memory and filters there rather than in the Realm query.
    /// </summary>
    public User GetUserById(string userId) => _realmDB.All<User>().ToList()
        .FirstOrDefault(user => user.UserId == userId);

    public Customer GetCustomerById(string customerId) => _realmDB.All<Customer>().ToList()
        .FirstOrDefault(customer => customer.CustomerId == customerId);
    
    public List<Customer> GetCustomers() => _realmDB.All<Customer>().ToList();
    
    public void AddCustomer(Customer customer) => _realmDB.Write(() => _realmDB.Add(customer));
    
    public void AddUser(User user) => _realmDB.Write(() => _realmDB.Add(user));
    /// <summary>
    /// Managed objects returned by this class may only be changed inside a write transaction such
    /// as the one this opens.
    /// </summary>
    public void Write(Action action) => _realmDB.Write(action);

    public void RemoveCustomer(Customer customer)
    {
        using (var transaction = _realmDB.BeginWrite())
        {
            _realmDB.Remove(customer);
            transaction.Commit();
        }
    }

    public void RemoveUser(User user)
    {
        using (var transaction = _realmDB.BeginWrite())
        {
            _realmDB.Remove(user);
            transaction.Commit();
        }
    }

    public List<User> GetUsers() => _realmDB.All<User>().ToList();

    public List<RootNodeListItem> GetAllNodeItems() => _realmDB.All<RootNodeListItem>().ToList();

    /// <summary>
    /// Looks up by primary key and returns that item's ParentId; blank input returns an empty
    /// string instead of querying.
    /// </summary>
    public string FindNodeItemByParentId(string parentId)
    {
        if (string.IsNullOrWhiteSpace(parentId))
        {
            return string.Empty;
        }

        return _realmDB.Find<RootNodeListItem>(parentId).ParentId;
    }

    public void WriteNodeItem(RootNodeListItem item) => _realmDB.Write(() => _realmDB.Add(item));

    public void RemoveNodeItem(RootNodeListItem item)
    {
        using (var transaction = _realmDB.BeginWrite())
        {
            _realmDB.Remove(item);
            transaction.Commit();
        }
    }

    /// <summary>
    /// The item must be managed by this Realm; the rename is saved when the transaction commits.
    /// </summary>
    public void RefreshNodeItem(RootNodeListItem item, string newNodeName)
    {
        using (var transaction = _realmDB.BeginWrite())
        {
            item.Name = newNodeName;
            transaction.Commit();
        }
    }

    #endregion
}
