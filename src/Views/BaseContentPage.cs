using MasterLink.Controls.Items;
using MasterLink.Entities.Models;
using MasterLink.Models.Tree;
using MasterLink.ViewModels;
using Microsoft.AppCenter.Crashes;

namespace MasterLink.Views;

/// <summary>
/// Base of every page: runs its view model's lifecycle as the page appears and disappears, and
/// builds the tree rows that the Build and Measurements pages both show.
/// </summary>
public class BaseContentPage : ContentPage
{
    public BaseContentPage()
    {
    }

    public BaseContentPage(BaseViewModel viewModel)
    {
        BindingContext = viewModel;
    }

    public string SearchBarFilter { get; set; }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (BindingContext is IViewModel viewModel)
        {
            viewModel.ViewAppearing();
            viewModel.ViewAppeared();
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        if (BindingContext is IViewModel viewModel)
        {
            viewModel.ViewDisappearing();
            viewModel.ViewDisappeared();
        }
    }

    protected void Handle(Exception exception)
    {
        Crashes.TrackError(exception);
    }

    /// <summary>
    /// Fills the page's ItemTemplateSelector: the root and ".." rows are the same on every page,
    /// the folder and file rows are the page's own.
    /// </summary>
    protected void FillItemTemplates(DataTemplate folderTemplate, DataTemplate fileTemplate)
    {
        var selector = (ItemTemplateSelector)Resources["ItemTemplateSelector"];
        selector.RootTemplate = CreateRootNodeTemplate();
        selector.DotsTemplate = CreateDotsNodeTemplate();
        selector.FolderTemplate = folderTemplate;
        selector.FileTemplate = fileTemplate;
    }

    /// <summary>
    /// A tap on a row; each tree page opens the node through its view model.
    /// </summary>
    protected virtual void ContentViewCell_OnTapPressed(object sender, RootNodeListItem node)
    {
    }

    /// <summary>
    /// Builds the row template for top-level folders. Every row gets the same root folder icon
    /// and shows its item's Name.
    /// </summary>
    protected DataTemplate CreateRootNodeTemplate()
    {
        // The factory runs for each row the list creates, so each row gets its own NodeItem
        // and its own tap subscription.
        return new DataTemplate(() =>
        {
            // The Name binding has no explicit source, so it resolves against the
            // BindingContext the list gives this cell.
            var contentViewCell = new NodeItem();
            contentViewCell.StyleId = "ContentViewCell";
            
            contentViewCell.SetValue(NodeItem.ImageProperty, ImageSource.FromFile("folder_root.png"));
            // Every created cell sends its taps to the same page handler.
            contentViewCell.TapPressed += ContentViewCell_OnTapPressed;
            
            contentViewCell.SetBinding(NodeItem.TextProperty, new Binding("Name"));
            
            return contentViewCell;
        });
    }

    /// <summary>
    /// Builds the row template for the ".." row, which opens the level above.
    /// </summary>
    protected DataTemplate CreateDotsNodeTemplate()
    {
        // The factory runs once per displayed entry, so each entry gets its own NodeItem and
        // TapPressed subscription.
        return new DataTemplate(() =>
        {
            NodeItem item = new()
            {
                StyleId = "ContentViewCell",
            };
            item.SetValue(NodeItem.FontSizeProperty, 30d);
            item.SetValue(NodeItem.ImageProperty, ImageSource.FromFile("folder_up.png"));
            item.TapPressed += ContentViewCell_OnTapPressed;
            // "Name" resolves against each entry's own BindingContext, not the page model.
            item.SetBinding(NodeItem.TextProperty, "Name");
            return item;
        });
    }
}
