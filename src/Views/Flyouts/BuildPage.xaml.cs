using MasterLink.ApplicationResources;
using MasterLink.Helpers;
using MasterLink.Models.Tree;
using MasterLink.Services;
using MasterLink.ViewModels.Base;
using MasterLink.ViewModels.Flyouts;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.Controls.Xaml;
using System.Collections.ObjectModel;

namespace MasterLink.Views.Flyouts;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class BuildPage : BaseContentPage
{
    #region Constructor

    public BuildPage()
	{
        InitializeComponent();

        On<iOS>().SetUseSafeArea(true);
        // Assigned after InitializeComponent, so this instance replaces the view model that the
        // XAML BindingContext resolved.
        BindingContext = new BuildViewModel();

        Microsoft.Maui.Controls.NavigationPage.SetHasNavigationBar(this, false);

        // Same-named entries such as file_1.txt appear at different levels, and some folders carry
        // no FileType attribute, so the loader must accept both.
        string projectTree = @"<?xml version = ""1.0"" encoding = ""utf-8""?>
<TreeViewProjectItems>
                <TreeViewItem Title = ""folder_1"">
                    <TreeViewItem Title = ""folder_11"">
                        <TreeViewItem Title = ""folder_111"" FileType = ""dir"" />
                        <TreeViewItem Title = ""file_111.txt"" FileType = ""file"" />
                    </TreeViewItem>
                    <TreeViewItem Title = ""file_1.txt"" FileType = ""file"" />
                </TreeViewItem>
                <TreeViewItem Title = ""file_1.txt"" FileType = ""file"" />
                <TreeViewItem Title = ""folder_2"">
                    <TreeViewItem Title = ""folder_21"">
                        <TreeViewItem Title = ""folder_211"" FileType = ""dir""/>
                        <TreeViewItem Title = ""file_211.txt"" FileType = ""file"" />
                    </TreeViewItem>
                    <TreeViewItem Title = ""file_2.txt"" FileType = ""file"" />
                </TreeViewItem>
                <TreeViewItem Title = ""file_2.txt"" FileType = ""file""/>
</TreeViewProjectItems>";

        ObservableCollection<TreeViewItem> treeViewItemsList = ProjectLoader.LoadFromString(projectTree);
        // If loading yields null, the page still shows the root node, just with no children.
        if (treeViewItemsList == null)
        {
            treeViewItemsList = new ObservableCollection<TreeViewItem>();
        }

        // A single root node wraps the loaded items. It takes the same title as the path label and
        // the root file type.
        TreeViewProjectItems treeViewProjectItems = new TreeViewProjectItems();
        treeViewProjectItems.Title = AppResources.SpecialRootPath;
        treeViewProjectItems.FileType = TreeViewItem.FILE_TYPE_ROOT;
        treeViewProjectItems.TreeViewItems = treeViewItemsList;
        // The CollectionView binds to this list, so it always holds exactly one item, the root.
        ObservableCollection <TreeViewItem> projectRootItems = new ObservableCollection<TreeViewItem>();
        projectRootItems.Add(treeViewProjectItems);
        (BindingContext as BuildViewModel).RootNodeItemsList = projectRootItems;
    }
    #endregion
}
