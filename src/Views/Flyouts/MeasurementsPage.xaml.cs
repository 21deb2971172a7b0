using System;
using MasterLink.ApplicationResources;
using MasterLink.Entities.Models;
using MasterLink.ViewModels.Flyouts;

namespace MasterLink.Views.Flyouts
{
    public partial class MeasurementsPage
    {
        /// <summary>
        /// async void because it is an event handler; exceptions must be caught here or they escape
        /// to the UI thread unobserved.
        /// </summary>
        private async void Picker_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (BindingContext is not MeasurementsViewModel vm)
                return;

            try
            {
                // The picked customer is already the view model's Customer through the binding; it
                // may be null when the selection is cleared.
                vm.ChooseCustomer();
            }
            catch (Exception ex)
            {
                Handle(ex);
            }
        }

        protected override void ContentViewCell_OnTapPressed(object sender, RootNodeListItem node) =>
            ((MeasurementsViewModel)BindingContext).TapItemCommand.Execute(node);

        private void TapGestureRecognizer_OnTapped(object sender, TappedEventArgs e) =>
            ContentViewCell_OnTapPressed(sender, (RootNodeListItem)((BindableObject)sender).BindingContext);
    }
}
