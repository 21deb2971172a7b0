namespace MasterLink.Entities.Models
{
    /// <summary>
    /// The measurements tree as exported to JSON: the comment and every node's path and data.
    /// </summary>
    public class ExportNodeInfo
    {
        public string Comment { get; set; }

        public List<MemNode> MemNodes { get; set; }
    }

    public class MemNode
    {
        public string MemPath { get; set; }

        public string MemData { get; set; }
    }
}
