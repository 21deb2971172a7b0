/*
 * Chooses the row template for each tree list item from its folder and dots flags and its parent
 * id.
 */
using MasterLink.Entities.Models;
using Microsoft.Maui.Controls;

namespace MasterLink.Models.Tree;

public class ItemTemplateSelector : DataTemplateSelector
{
    public DataTemplate DotsTemplate { get; set; }

    public DataTemplate RootTemplate { get; set; }

    public DataTemplate FolderTemplate { get; set; }

    public DataTemplate FileTemplate { get; set; }

    protected override DataTemplate OnSelectTemplate(object obj, BindableObject container)
    {
        // Any item that is not a RootNodeListItem makes this cast throw.
        var rootNode = (RootNodeListItem)obj;

        // Folder is checked first, so an item flagged as both folder and dots gets a folder
        // template; for example, ParentId "1" gives RootTemplate and "7" gives FolderTemplate.
        if (rootNode.IsFolder)
        {
            return rootNode.ParentId.Equals("1") ? RootTemplate : FolderTemplate;
        }

        if (rootNode.IsDots)
        {
            return DotsTemplate;
        }

        return FileTemplate;
    }
}
