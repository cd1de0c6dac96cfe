// The Settings jobs: theme, colours, clearing data, upload and download, contact email, background sync.
using CommunityToolkit.Maui.Views;
using Firebase.Database;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Plugin.InAppBilling;
using Xunit;

namespace DevSesh.Tests;

public class SettingsTests : PhoneTest
{
    #region Helpers
    /// <summary>
    /// Signs up, then logs in with the same credentials, and returns the screen after login.
    /// </summary>
    string SignIn() => Run("tap Need an account? Sign Up", "type Email ada@example.com", "type Password secret123",
        "type Confirm Password secret123", "tap Create Account", "tap Login");

    string NewProject(string name) => Run("tap New Project", "type Project Name " + name, "tap Create Project");

    // the users' node of the Firebase stand-in, "null" when empty
    static string Cloud() => new FirebaseClient("https://devsesh.example.com/").Child("users").OnceAsJsonAsync().Result;

    // background syncs and uploads run on pool threads: wait for them
    static string Until(Func<string> read, string text)
    {
        // Tries up to 50 times, 100 ms apart (about 5 s). It returns the last read whether or not
        // the text appeared, so the caller's assertion reports a miss.
        for (int i = 0; i < 50 && !read().Contains(text); i++) Thread.Sleep(100);
        return read();
    }

    AppTheme UserTheme() => phone.OnUi(() => Application.Current.UserAppTheme);
    #endregion

    [Fact]
    public void Theme_IsAppliedAndKeptAcrossARestart_AnUnknownNameSelectsNothing()
    {
        StartAsGuest();
        // The default theme is System.
        Assert.Contains("Picker \"Theme\": System", Run("menu", "tap Settings"));
        // Picking Dark applies it straight away as the app's user theme.
        Run("pick Theme_Picker Dark");
        Assert.Equal(AppTheme.Dark, UserTheme());

        StartAsGuest();
        // After a restart, the Dashboard applies the saved Dark theme before Settings is opened.
        Assert.Equal(AppTheme.Dark, UserTheme()); // the Dashboard applies it at start
        Assert.Contains("Picker \"Theme\": Dark", Run("menu", "tap Settings"));

        // Saves a name that matches no theme, directly through the controller.
        phone.OnUi(() => App.app_controller.SaveAppTheme("Purple"));
        StartAsGuest();
        // An unknown name leaves the theme unspecified and the picker empty, without an error.
        Assert.Equal(AppTheme.Unspecified, UserTheme());
        string screen = Run("menu", "tap Settings");
        Assert.Contains("Picker \"Theme\": (none)", screen);
        Assert.DoesNotContain("App error", screen);
    }

    [Fact]
    public void Colours_SlidersPreviewApplyKeepsHexAcrossARestart_CancelChangesNothing_ResetRestoresTheTheme()
    {
        StartAsGuest();
        NewProject("Alpha");
        Run("menu", "tap Settings");
        // The default project colour is #3498DB, whose blue channel 0xDB is 219.
        Assert.Contains("\"219\"   #BlueValue_Label", Run("tap Project_Border")); // #3498DB
        AssertPopupFitsTheScreen("Layout_Grid");
        // Slider 1 gives 255 and slider 0.5 gives 128 (127.5 rounded up).
        string screen = Run("slide RedValue_Slider 1", "slide GreenValue_Slider 0.5");
        Assert.Contains("\"255\"   #RedValue_Label", screen);
        Assert.Contains("\"128\"   #GreenValue_Label", screen);
        // The preview box's brush carries the exact slider fractions for red and green.
        Assert.Equal((1f, 0.5f), phone.OnUi(() => ((Border)((Element)Popup.OpenPopups.Last()).FindByName("ColorBox_Border")).Background is SolidColorBrush b ? (b.Color.Red, b.Color.Green) : default));
        // Apply stores red FF, green 0x80 and the untouched blue DB as #FF80DB.
        Assert.Contains("(tap area #FF80DB)   #Project_Border", Run("tap Apply"));

        Run("tap Tasks_Border", "slide BlueValue_Slider 0");
        // Cancel discards the blue change, so tasks keep #FF006E.
        Assert.Contains("(tap area #FF006E)   #Tasks_Border", Run("tap Cancel"));

        Run("menu", "tap Dashboard");
        // The project's own display colour follows the applied hex.
        Assert.Equal("#FF80DB", phone.OnUi(() => App.app_controller.Projects[0].Display_Color.ToArgbHex()));

        // the hex round trip: a restart shows the same swatch and the picker the same channels
        StartAsGuest();
        // After a restart the swatch is rebuilt from the saved hex.
        Assert.Contains("(tap area #FF80DB)   #Project_Border", Run("menu", "tap Settings"));
        // The picker reads 0x80 back as 128.
        Assert.Contains("\"128\"   #GreenValue_Label", Run("tap Project_Border"));
        // Closes the picker without changes, then resets the colour scheme.
        Run("tap Cancel", "tap Reset Color Scheme");
        Assert.Contains("(tap area #3498DB)   #Project_Border", Run("answer Yes"));
        // After the reset, the projects colour equals the theme's Theme_Projects_01 resource.
        Assert.Equal(phone.OnUi(() => ((Color)Application.Current.Resources["Theme_Projects_01"]).ToArgbHex()),
            phone.OnUi(() => App.app_controller.ColorProfile.Projects.ToArgbHex()));
    }

    [Fact]
    public void ClearDeveloperData_EmptiesTheProfileAndTheMenuHeader()
    {
        StartAsGuest();
        Run("tap Profile", "type Developer Name Ada", "tap Save and Close");
        Assert.Contains("\"Ada\"", Run("menu"));
        Run("tap Settings", "tap Clear Developer Data");
        // Clearing needs a Yes, and then a toast confirms it.
        Assert.Contains("Toast: Developer Data has successfully been cleared.", Run("answer Yes"));
        Assert.True(string.IsNullOrEmpty(phone.OnUi(() => App.app_controller.Developer.Name)));
        // The flyout header no longer shows the cleared name.
        Assert.DoesNotContain("\"Ada\"", Run("menu"));
    }

    [Fact]
    public void DeleteAllProjects_LeavesTheDashboardEmpty()
    {
        StartAsGuest();
        NewProject("Alpha");
        Run("menu", "tap Settings", "tap Delete All Projects");
        Assert.Contains("Toast: All projects have successfully been deleted.", Run("answer Yes"));
        Assert.Contains("\"No projects found\"", Run("menu", "tap Dashboard"));
        // The deletion reaches the device, so a restart still shows no projects.
        Assert.Contains("\"No projects found\"", StartAsGuest());
    }

    [Fact]
    public void Upload_IsRefusedWithoutPro_WithProWritesTheDevicesDataToTheUsersNode()
    {
        StartAsGuest();
        // Made as a guest, so nothing has synced yet.
        NewProject("Alpha"); // a guest's project: not in the cloud yet
        Run("menu", "tap Settings", "tap Login");
        // Right after sign-in, Settings shows that nothing has been uploaded.
        Assert.Contains("\"No data uploaded yet\"", SignIn());

        // Without the pro product, Upload opens the upgrade popup instead.
        Assert.Contains("--- popup Popup_UpgradePage", Run("tap Upload Data"));
        // "Maybe Later" closes it without starting a loading popup, and the users node stays
        // "null".
        Assert.DoesNotContain("Popup_LoadingPage", Run("tap Maybe Later"));
        Assert.Equal("null", Cloud());

        // a download of a user with no cloud data keeps the device's
        Run("tap Download Data", "answer Yes");
        // A download with no cloud data leaves the device's projects as they were.
        Assert.Equal("Alpha", phone.OnUi(() => App.app_controller.Projects.Single().Name));

        // Owns the product by the literal id "devsesh_pro".
        CrossInAppBilling.GiveOwnedProductForTest("devsesh_pro");
        Assert.Contains("*** Alert: \"Upload Data\"", Run("tap Upload Data"));
        Run("answer Yes");
        // The upload runs off the UI thread, so this polls the screen for its toast.
        string screen = Until(phone.Screen, "Toast: Success - Data uploaded to database");
        Assert.Contains("Toast: Success - Data uploaded to database", screen);
        Assert.Contains("\"Last sync: ", screen);
        string cloud = Cloud();
        // The node holds the project, a developer entry, the project colour as hex, and last_sync.
        foreach (string part in new[] { "\"Alpha\"", "\"developer\"", "\"color_projects\":\"#3498DB\"", "\"last_sync\"" })
            Assert.Contains(part, cloud);
    }

    [Fact]
    public void Download_ASecondDeviceGetsTheFirstOnesProjects_OfflineChangesNothing()
    {
        // The first device signs up; after that its new project reaches the cloud by background
        // sync.
        Start();
        SignIn();
        NewProject("Alpha");
        Until(Cloud, "Alpha");

        // A second device folder shares the same Firebase directory, so it can log in to the
        // account made on the first.
        Start("phone2");
        // Projects are cleared locally before going offline, so a successful download is visible
        // later.
        Run("type Email ada@example.com", "type Password secret123", "tap Login", "menu", "tap Settings", "tap Delete All Projects", "answer Yes", "offline");
        Assert.Contains("*** Alert: \"No Internet Connection\"", Run("tap Upload Data"));
        Run("answer OK");
        Assert.Contains("*** Alert: \"No Internet Connection\"", Run("tap Download Data"));
        Run("answer OK");
        // Neither refused action changes the empty project list.
        Assert.Empty(phone.OnUi(() => App.app_controller.Projects));

        Run("online", "tap Download Data");
        // Once online, the download brings the first device's project.
        Assert.Contains("Toast: Success - Data downloaded from database", Run("answer Yes"));
        Assert.Contains("\"Alpha\"", Run("menu", "tap Dashboard"));
    }

    [Fact]
    public void ContactEmail_ShowsTheShippedAddress_TapCopiesIt()
    {
        // The expected address is read from the shipped raw file in the test output and trimmed.
        string shipped = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Raw", "contact_email.txt")).Trim();
        StartAsGuest();
        Assert.Contains($"\"{shipped}\" (tap)   #ContactEmail_Label", Run("menu", "tap Settings"));
        // Tapping the label copies that address to the clipboard.
        Assert.Contains("Clipboard: " + shipped, Run("tap ContactEmail_Label"));
    }

    [Fact]
    public void BackgroundSync_ASignedInUsersEditsReachTheCloud_AGuestsStayOnTheDevice()
    {
        // A separate "guest" device folder keeps the guest's data apart from the signed-in device.
        StartAsGuest("guest");
        NewProject("Solo");
        Run("tap Profile", "type Developer Name Gus", "tap Save and Close");
        // A guest's project and profile never reach the cloud.
        Assert.Equal("null", Cloud());

        Start();
        SignIn();
        Run("tap Profile", "type Developer Name Ada", "tap Save and Close");
        NewProject("Alpha");
        // The first "item 1" opens the project and the second opens the new session. The two Start
        // Session taps open the popup and then confirm it.
        Run("tap item 1", "tap Start Session", "tap Start Session", "tap item 1", "tap New Task", "type Task Name Fix bug", "tap Create Task");
        // Green slider 1 turns the tasks colour from #FF006E to #FFFF6E.
        Run("menu", "tap Settings", "tap Tasks_Border", "slide GreenValue_Slider 1", "tap Apply");
        // Waits for the last change, the colour, to appear in the cloud before checking the rest.
        string cloud = Until(Cloud, "#FFFF6E");
        foreach (string part in new[] { "\"Ada\"", "\"Alpha\"", "\"Fix bug\"", "\"color_tasks\":\"#FFFF6E\"" })
            Assert.Contains(part, cloud);
    }
}
