using MasterLink.Entities.Constants;
using Realms;

namespace MasterLink.Entities.Models
{
    /// <summary>
    /// A node of the measurement tree: a folder, a file with its measurement details, or the ".."
    /// row. Its path is the instrument's path of the node, so the depth comes from it.
    /// </summary>
    public class RootNodeListItem : RealmObject
    {
        private string _name;
        private bool _isSelected;
        private bool _isSelectionVisible;

        [PrimaryKey]
        public string Id { get; set; }

        public string ParentId { get; set; }

        public string Path { get; set; }

        public string ParentPath { get; set; }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged();
            }
        }

        public bool IsFolder { get; set; }

        public bool IsDots { get; set; }

        public string FileDetails { get; set; }

        public string FunctionName { get; set; }

        public DateTime CreatedAt { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                RaisePropertyChanged();
            }
        }

        public bool IsSelectionVisible
        {
            get => _isSelectionVisible;
            set
            {
                _isSelectionVisible = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The root "/" is at depth 0, "/A" at 1 and "/A/B" at 2.
        /// </summary>
        public int Level => Path?.Split(DeviceConstants.SeparatorSymbol, StringSplitOptions.RemoveEmptyEntries).Length ?? 0;
    }
}
