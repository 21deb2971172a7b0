using System;
using MasterLink.ApplicationResources;
using MasterLink.Logic;
using MasterLink.ViewModels.Flyouts;

namespace MasterLink.Views.Flyouts
{
    public partial class MeasurementsPage
    {
        public MeasurementsPage()
        {
            InitializeComponent();
        }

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
                // Passes the picked customer object itself, which may be null when the selection
                // is cleared.
                await vm.OpenNodeCommand.ExecuteAsync(thisPicker.SelectedItem);
            }
            catch (Exception ex)
            {
                Handle(ex);
            }
        }
    }
}
