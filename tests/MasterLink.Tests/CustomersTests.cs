/*
 * Drives the customers page as a user would. Each test starts the app in its own data folder,
 * opens the add form as a modal page, types values into its entries and runs the form's commands
 * through the UI dispatcher. Storage is checked by starting the app again on the same data folder
 * and choosing the page anew. Confirmation popups are answered while the command that raised them
 * is still pending, so those commands are started first and awaited only after the answer.
 */
using InputKit.Shared.Controls;
using MasterLink.ApplicationResources;
using MasterLink.Enums;
using MasterLink.Popups;
using MasterLink.ViewModels;
using MasterLink.ViewModels.Flyouts;
using MasterLink.Views;
using MasterLink.Views.Flyouts;
using RGPopup.Maui.Services;

namespace MasterLink.Tests;

public class CustomersTests
{
    /// <summary>
    /// Types the values into the form's entries, in their order on the page.
    /// </summary>
    internal static Task Fill(TestApp app, Page page, params string[] values) => app.Ui(() =>
    {
        // Entries are taken in visual-tree order, so the value at index i lands in the i-th entry.
        // More values than entries would throw, and fewer leave the remaining entries as they
        // were.
        var entries = page.GetVisualTreeDescendants().OfType<AdvancedEntry>().ToList();
        for (var i = 0; i < values.Length; i++)
        {
            entries[i].Text = values[i];
        }

        // The count is returned only so the lambda is a function with a result, which makes it
        // match the Ui<T> overload.
        return entries.Count;
    });

    private static async Task Add(TestApp app, CustomersViewModel customers, params string[] values)
    {
        await app.Ui(() => customers.AddCustomerCommand.ExecuteAsync(null));
        await Fill(app, app.Modal, values);
        // The modal is read again after filling, so the save runs on the view model of the form
        // that was just opened.
        await app.Ui(() => ((AddCustomerViewModel)app.Modal.BindingContext).SaveCommand.ExecuteAsync(null));
    }

    [Fact]
    public async Task Customers_are_added_kept_after_a_restart_edited_and_removed()
    {
        var app = TestApp.Start();
        var customers = await app.Choose<CustomersViewModel>(typeof(CustomersPage));
        Assert.Equal(DataState.Empty, customers.DataState);

        await Add(app, customers, "KD-Alpha", "Acme", "Anna Berg", "Main Street", "N-0150", "Oslo", "22.33", "anna.berg");
        await Add(app, customers, "KD-Beta", "Bolt", "Bo Lind", "Side Street", "S-111", "Lund", "46.1", "bo.lind");
        // No modal is left after the second save, which shows that each save closes its form.
        Assert.Null(app.Modal);

        // With the same data folder and a new host, both customers must come back from storage in
        // the order they were added.
        app = TestApp.Start(app.DataFolder);
        customers = await app.Choose<CustomersViewModel>(typeof(CustomersPage));
        Assert.Equal(new[] { "Anna Berg", "Bo Lind" }, customers.Customers.Select(c => c.ContactPerson));
        Assert.Equal(DataState.Idle, customers.DataState);

        await app.Ui(() => customers.OpenCustomerDetailsCommand.ExecuteAsync(customers.Customers[0]));
        var details = (PersonDetailsViewModel)app.Modal.BindingContext;
        Assert.Equal("KD-Alpha", details.CustomerNumber);
        await app.Ui(() => details.EditCommand.ExecuteAsync(null));
        var form = app.Modal;
        Assert.IsType<AddCustomerPage>(form);
        // The form opened by Edit is filled from the customer, so its third entry already holds
        // the contact person.
        Assert.Equal("Anna Berg", form.GetVisualTreeDescendants().OfType<AdvancedEntry>().ElementAt(2).Text);
        // Only the first two entries are typed. The others keep the values the edit form was
        // filled with, so only the company changes.
        await Fill(app, form, "KD-Alpha", "Acme North");
        await app.Ui(() => ((AddCustomerViewModel)form.BindingContext).SaveCommand.ExecuteAsync(null));
        Assert.Equal("Acme North", details.Company);
        await app.Ui(() => details.BackCommand.ExecuteAsync(null));
        Assert.Null(app.Modal);
        Assert.Equal("Acme North", customers.Customers[0].Company);

        // This is not awaited yet because the command waits on its confirmation popup. LeftButton
        // keeps both customers, and RightButton below removes the second.
        var removing = app.Ui(() => customers.RemoveCustomerCommand.ExecuteAsync(customers.Customers[1]));
        await app.Answer("LeftButton");
        await removing;
        Assert.Equal(2, customers.Customers.Count);
        removing = app.Ui(() => customers.RemoveCustomerCommand.ExecuteAsync(customers.Customers[1]));
        await app.Answer("RightButton");
        await removing;

        app = TestApp.Start(app.DataFolder);
        customers = await app.Choose<CustomersViewModel>(typeof(CustomersPage));
        Assert.Equal(new[] { "Acme North" }, customers.Customers.Select(c => c.Company));
    }

    [Fact]
    public async Task A_field_that_breaks_its_rule_is_refused_and_nothing_is_stored()
    {
        var app = TestApp.Start();
        var customers = await app.Choose<CustomersViewModel>(typeof(CustomersPage));

        await app.Ui(() => customers.AddCustomerCommand.ExecuteAsync(null));
        // Only seven values go into the form. The seventh is not of the kind the first test typed
        // into that entry, and the eighth entry is left empty, so the save must refuse the form.
        await Fill(app, app.Modal, "KD-Gamma", "Acme", "Anna Berg", "Main Street", "N-0150", "Oslo", "+47 22 33");
        var saving = app.Ui(() => ((AddCustomerViewModel)app.Modal.BindingContext).SaveCommand.ExecuteAsync(null));
        await TestApp.WaitFor(() => PopupNavigation.Instance.PopupStack.Count > 0);
        Assert.Equal(ValidationResources.CommonValidationMessage, ((OkPopup)PopupNavigation.Instance.PopupStack[0].Content).ContentText);
        await app.Answer("RightButton");
        await saving;

        // After the message is dismissed, the refused form is still open, and leaving it stores
        // nothing.
        Assert.IsType<AddCustomerPage>(app.Modal);
        await app.Ui(() => ((AddCustomerViewModel)app.Modal.BindingContext).BackCommand.ExecuteAsync(null));
        Assert.Empty(customers.Customers);
    }
}
