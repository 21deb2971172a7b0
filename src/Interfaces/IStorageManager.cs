using MasterLink.Entities.Models;
using System.Collections.ObjectModel;

namespace MasterLink.Interfaces
{
    /// <summary>
    /// Access to the Realm-backed node tree, customers and technicians; every mutation must go
    /// through Write or the methods here, not outside a transaction.
    /// </summary>
    public interface IStorageManager
    {
        /// <summary>
        /// Converting recieved JSON from device as string to tree of RootNodeListItems
        /// </summary>
        /// <param name="fileAsString">JSON</param>
        /// <param name="roodId">New root id of root node</param>
        void CreateTreeFromFile(string fileAsString, string rootId, List<string> detailsFiles);

        /// <summary>
        /// Deleting all NodeItems in Realm database
        /// </summary>
        void ClearRootNodeItems();

        /// <summary>
        /// Creating empty folder-tree
        /// </summary>
        /// <param name="rootItem"></param>
        ObservableCollection<RootNodeListItem> CreateEmptyTree(RootNodeListItem rootItem);

        /// <summary>
        /// Geting NodeItems by parentParentId
        /// </summary>
        /// <param name="parentId"></param>
        /// <returns>Nodes in Realm database as collection</returns>
        List<RootNodeListItem> GetItemsByParentParentId(string parentId);

        /// <summary>
        /// Getting NodeItems by parentId
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        List<RootNodeListItem> GetItemsByParentId(string itemId);

        /// <summary>
        /// Getting NodeItems by Id
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        List<RootNodeListItem> GetItemsById(string itemId);


        /// <summary>
        /// Getting NodeItems by Id
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        RootNodeListItem GetItemById(string itemId);

        /// <summary>
        /// Converting collection of NodeItems to JSON
        /// </summary>
        /// <param name="comment"></param>
        /// <returns></returns>
        string ConvertNodeListToNodeAsJson(string comment);

        /// <summary>
        /// Writing a new or updating an old NodeItem in Realm database
        /// </summary>
        /// <param name="item"></param>
        void WriteNodeItem(RootNodeListItem item);

        /// <summary>
        /// Deleting NodeItem from Realm database
        /// </summary>
        /// <param name="item"></param>
        void RemoveNodeItem(RootNodeListItem item);

        /// <summary>
        /// Getting all NodeItems from Realm database
        /// </summary>
        /// <returns></returns>
        List<RootNodeListItem> GetAllNodeItems();

        /// <summary>
        /// Finding needed item in Realm database by its parent Id
        /// </summary>
        /// <param name="itemParentId"></param>
        /// <returns></returns>
        string FindNodeItemByParentId(string itemParentId);

        /// <summary>
        /// Looks up a node by its path within the tree rather than by id.
        /// </summary>
        RootNodeListItem GetItemByPath(string path);

        /// <summary>
        /// Serialises the current tree as plain strings, unlike ConvertNodeListToNodeAsJson which
        /// also embeds the comment.
        /// </summary>
        string ConvertNodeListToNodeAsStrings();

        /// <summary>
        /// Getting User-Technik from Realm database
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        User GetUserById(string userId);

        /// <summary>
        /// Getting customer from Realm database
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        Customer GetCustomerById(string customerId);

        /// <summary>
        /// Getting all Customers from Realm database
        /// </summary>
        /// <returns></returns>
        public List<Customer> GetCustomers();

        /// <summary>
        /// Add customer to Realm database - defaultnode
        /// If node exists, then renaming it
        /// </summary>
        /// <param name="customer"></param>
        void AddCustomer(Customer customer);

        /// <summary>
        /// Add user-technik to Realm database - user
        /// If node exists, then renaming it
        /// </summary>
        /// <param name="user"></param>
        void AddUser(User user);

        /// <summary>
        /// Save modified object in Realm
        /// </summary>
        /// <param name="action"></param>
        void Write(Action action);

        /// <summary>
        /// Deleting customer from Realm database - defaultnode
        /// </summary>
        /// <param name="customer"></param>
        void RemoveCustomer(Customer customer);

        /// <summary>
        /// Getting users from Realm database
        /// </summary>
        /// <returns></returns>
        public List<User> GetUsers();

        /// <summary>
        /// Deleting users from Realm database - user
        /// </summary>
        /// <param name="user"></param>
        void RemoveUser(User user);

        /// <summary>
        /// Renamaing only one node in Realm database. Node will be replaced with a new one
        /// </summary>
        /// <param name="item">Old node, which data will be saved in a new one</param>
        /// <param name="newNodeName">New name of node</param>
        void RefreshNodeItem(RootNodeListItem item, string newNodeName);
    }
}
