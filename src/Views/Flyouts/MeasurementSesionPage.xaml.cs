using MasterLink.Controls.Borders;
using MasterLink.Controls.Items;
using MasterLink.Entities.EntityModels;
using MasterLink.Entities.Models;
using MasterLink.Resources.Libraries;
using MasterLink.Resources.Libraries.Extensions;
using MasterLink.ViewModels.Flyouts;

namespace MasterLink.Views.Flyouts
{
    public partial class MeasurementsPage : BaseContentPage
    {
        /// <summary>
        /// Without an argument, node is null and goes to the page model as is.
        /// </summary>
        public MeasurementsPage(PdfRootItem node = default!)
        {
            InitializeComponent();
            
            BindingContext = new MeasurementsPageModel(node);
        }

        /// <summary>
        /// Шаблон элемента узла
        /// </summary>
        private DataTemplate createNodeItemTemplate()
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
}
