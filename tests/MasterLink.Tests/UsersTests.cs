/*
 * Adds two users, one with a photo taken from a temporary file named through the pick setting. It
 * selects that user so the build page shows the name, then removes the user again, checking the
 * page's state and list along the way.
 */
using MasterLink.Enums;
using MasterLink.ViewModels;
using MasterLink.ViewModels.Flyouts;
using MasterLink.Views.Flyouts;

namespace MasterLink.Tests;

public class UsersTests
{
    [Fact]
    public async Task Users_are_added_with_a_photo_selected_into_the_header_and_removed()
    {
        var photo = Path.Combine(Directory.CreateTempSubdirectory("masterlink-photo-").FullName, "face.png");
        File.WriteAllBytes(photo, new byte[] { 1, 2, 3 });
        var app = TestApp.Start(pick: photo);
        var users = await app.Choose<UsersViewModel>(typeof(UsersPage));
        // Before any user is stored, the page's state is NoData.
        Assert.Equal(DataState.NoData, users.DataState);

        await app.Ui(() => users.AddUserCommand.ExecuteAsync(null));
        var form = (AddUserViewModel)app.Modal.BindingContext;
        var photographing = app.Ui(() => form.SetUserPhotoCommand.ExecuteAsync(null));
        // The photo command waits on a popup, and its left button is taken here.
        await app.Answer("LeftButton");
        await photographing;
        await CustomersTests.Fill(app, app.Modal, "Tom Test", "Acme", "Tina Tester");
        await app.Ui(() => form.SaveCommand.ExecuteAsync(null));
        await app.Ui(() => users.AddUserCommand.ExecuteAsync(null));
        await CustomersTests.Fill(app, app.Modal, "Uwe Test", "Bolt", "Ulla Ulm");
        await app.Ui(() => ((AddUserViewModel)app.Modal.BindingContext).SaveCommand.ExecuteAsync(null));

        Assert.Equal(DataState.Loaded, users.DataState);
        var tina = users.Users.Single(u => u.ContactPerson == "Tina Tester");
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(tina.ImageSourcePath));
        // The photo is stored as a copy with the same three bytes under the data folder's cache,
        // not referenced where it was picked.
        Assert.StartsWith(Path.Combine(app.DataFolder, "cache"), tina.ImageSourcePath);

        await app.Ui(() => users.SelectUserCommand.ExecuteAsync(tina));
        Assert.Equal("User: Tina Tester has been selected", users.ToastMessage);
        var build = await app.Choose<BuildViewModel>(typeof(BuildPage));
        Assert.Equal("Tina Tester", build.UserName);

        users = await app.Choose<UsersViewModel>(typeof(UsersPage));
        var removing = app.Ui(() => users.RemoveUserCommand.ExecuteAsync(users.Users.Single(u => u.ContactPerson == "Tina Tester")));
        await app.Answer("RightButton");
        await removing;
        // Removing the selected user also clears the selected user name.
        Assert.Equal(string.Empty, users.UserName);
        Assert.Equal(new[] { "Ulla Ulm" }, users.Users.Select(u => u.ContactPerson));
    }
}
