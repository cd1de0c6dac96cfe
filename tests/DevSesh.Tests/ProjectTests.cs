// Dashboard, new/edit/delete project, unsaved-change prompts, opening a project and the developer profile.
using System.Reflection;
using CommunityToolkit.Maui.Views;
using DataLibrary.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Plugin.InAppBilling;
using Xunit;

namespace DevSesh.Tests;

public class ProjectTests : PhoneTest
{
    /// <summary>
    /// Dates are formatted yyyy-MM-dd, the same form the screen shows for date pickers and the
    /// "date" command takes. They are computed once when the class loads.
    /// </summary>
    static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd"), Yesterday = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");

    // Puts projects on the device through the app's controller, then restarts as a guest
    string Seed(params ProjectModel[] projects)
    {
        // The app controller only exists once a phone is running, so a phone is started first if
        // this test has none yet.
        if (phone == null) StartAsGuest();
        // Runs on the UI thread: appends the projects to the in-memory list after any existing
        // ones, then writes the whole list to the device folder.
        phone.OnUi(() => { App.app_controller.Projects.AddRange(projects); App.app_controller.SaveProjects_ToDevice(); });
        // Restarting makes the Dashboard load the projects back from the device file, so a seeded
        // project appears only if it was saved.
        return StartAsGuest();
    }

    /// <summary>
    /// Writes the same fixed bytes to logo.png under the test root on every call, so a later
    /// File.ReadAllBytes(Logo()) equals what an earlier pick read.
    /// </summary>
    string Logo()
    {
        string file = Path.Combine(root, "logo.png");
        File.WriteAllBytes(file, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC"));
        return file;
    }

    // A photo picker whose user has denied the photos permission
    public class DeniedPicker : DispatchProxy
    {
        /// <summary>
        /// Every call on the proxied IMediaPicker lands here: the IsCaptureSupported getter answers
        /// true, and any other member returns a Task already faulted with a PermissionException.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args) =>
            method.Name == "get_IsCaptureSupported" ? true : Task.FromException<FileResult>(new PermissionException("Photos permission was denied."));
    }

    // Taps the photo with the permission denied: the error shows, and no popup stays open
    void DeniedPhoto(string image)
    {
        // Calls MediaPicker's non-public static SetDefault by reflection, so every pick for the
        // rest of the test goes through the denying proxy.
        phone.OnUi(() => typeof(MediaPicker).GetMethod("SetDefault", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, [DispatchProxy.Create<IMediaPicker, DeniedPicker>()]));
        string screen = Run("tap " + image);
        // The permission message reaches the user as an "Error" alert rather than as an unhandled
        // "App error".
        Assert.Contains("*** Alert: \"Error\" An error occurred: Photos permission was denied.", screen);
        Assert.DoesNotContain("App error", screen);
        Run("answer Okay");
        // After the alert is answered, no picker or loading popup may remain in Popup.OpenPopups.
        Assert.Empty(phone.OnUi(() => Popup.OpenPopups));
    }

    [Fact]
    public void Dashboard_ListsTheCards_WithActiveAndFinished_AndKeepsThemAfterARestart()
    {
        string screen = StartAsGuest();
        Assert.Contains("\"No projects found\"", screen);
        screen = Run("tap Create Project", "type Project Name Site", "tap Create Project");
        Assert.Contains("\"Site\"", screen);

        // "Done" ended yesterday, so it counts as Finished; "Busy" has a session with ClockIn but
        // no ClockOut, so it counts as Active.
        screen = Seed(new ProjectModel { Id = "1_Done", Name = "Done", EndDate = DateTime.Today.AddDays(-1) },
                      new ProjectModel { Id = "2_Busy", Name = "Busy", Sessions = [new SessionModel { Id = "s", ClockIn = DateTime.Now }] });
        // The project made in the UI survives the restart inside Seed, so 1 + 2 seeded = 3 cards.
        Assert.Contains("List (3 items)", screen);
        Assert.DoesNotContain("No projects found", screen);
        // The seeded projects follow "Site" in insertion order as items 2 and 3, and neither has a
        // logo.
        Assert.Matches("item 2\\s+Image \\(none\\)\\s+\"Finished\"\\s+\"Done\"\\s+- item 3\\s+Image \\(none\\)\\s+\"Active\"\\s+\"Busy\"", screen);
        // Every card takes its colour from the colour profile's Projects entry.
        Assert.True(phone.OnUi(() => App.app_controller.Projects.All(p => p.Display_Color == App.app_controller.ColorProfile.Projects)));
    }

    [Fact]
    public void NewProject_WithALogo_IsSaved_ShownOnTheDashboard_AndCountsAnAd()
    {
        StartAsGuest();
        string screen = Run("tap New Project");
        // A new project page defaults the rate to 0.00 and the start date to today, and it shows
        // no End Date picker.
        Assert.Contains("TextField \"Hourly Rate\": 0.00", screen);
        Assert.Contains($"\"Start Date\": {Today}", screen);
        Assert.DoesNotContain("End Date", screen);

        // An empty name, then a rate that is not a number, keep the page open with the field's message
        screen = Run("tap Create Project");
        Assert.Contains("=== NewProjectPage", screen);
        // The validation text sits directly under the name entry, and the page stays open.
        Assert.Matches("\"Project Name\":\\s+#ProjectName_Entry\\s+\"Minimum 1 characters\"", screen);
        screen = Run("type Project Name X", "type Hourly Rate 4x", "tap Create Project");
        Assert.Contains("=== NewProjectPage", screen);
        // The invalid text "4x" stays in the field, with "Enter a number" below it, and nothing is
        // saved.
        Assert.Matches("\"Hourly Rate\": 4x\\s+#ProjectHourlyRate_Entry\\s+\"Enter a number\"", screen);
        Assert.DoesNotContain("App error", screen);
        Assert.Empty(phone.OnUi(() => App.app_controller.Projects));

        // The "photo" command supplies the file, and tapping the logo image picks it. Yesterday is
        // used so the stored StartDate can be told apart from the default.
        screen = Run("photo " + Logo(), "tap ProjectLogo_Image", "type Project Name Site One", "type Description A web site",
                     "type Hourly Rate 45.50", $"date StartDate_Picker {Yesterday}", "tap Create Project");
        Assert.Contains("=== DashboardPage", screen);
        Assert.Contains("Image (picture)", screen);
        Assert.Contains("\"Site One\"", screen);
        // Creating a project counts as an ad action, which here triggers an interstitial.
        Assert.Contains("Ad shown: interstitial", screen);

        ProjectModel p = phone.OnUi(() => App.app_controller.Projects.Single());
        // The Id is "<unix seconds>_<name>". For example, "1700000000_Site One" parses to
        // 1700000000, which must lie within the last 60 s.
        long seconds = long.Parse(p.Id.Split('_')[0]);
        Assert.Equal(seconds + "_Site One", p.Id);
        Assert.InRange(DateTimeOffset.Now.ToUnixTimeSeconds() - seconds, 0, 60);
        // The logo is stored as the Base64 of the picked file's bytes.
        Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(Logo())), p.Logo);
        Assert.Equal(("A web site", 45.50M, DateTime.Today.AddDays(-1)), (p.Description, p.HourlyRate, p.StartDate));

        Run("tap New Project");
        DeniedPhoto("ProjectLogo_Image");
        // A denied pick leaves the logo image empty and still tappable.
        Assert.Contains("Image (none) (tap)   #ProjectLogo_Image", phone.Screen());
    }

    [Fact]
    public void NewProject_AtTheFreeLimit_OpensTheUpgradePopup_UnlessPro()
    {
        StartAsGuest();
        // The free limit is read from the ad controller, so the test follows whatever value the
        // app uses.
        int max = phone.OnUi(() => App.ad_controller.MaxProjectsBeforePro);
        // Exactly max projects are seeded, with Ids "1_P" to "max_P", which puts the device at the
        // limit.
        string screen = Seed(Enumerable.Range(1, max).Select(i => new ProjectModel { Id = $"{i}_P", Name = $"P{i}" }).ToArray());
        screen = Run("tap New Project");
        Assert.Contains("=== DashboardPage", screen);
        Assert.Contains("--- popup Popup_UpgradePage", screen);
        // The upgrade popup replaces the new-project page, and no project is added.
        Assert.Equal(max, phone.OnUi(() => App.app_controller.Projects.Count));

        // Owns the product id the controller checks; owned products are cleared only in the base
        // constructor, so ownership lasts for this test.
        CrossInAppBilling.GiveOwnedProductForTest(phone.OnUi(() => App.ad_controller.ProUpgrade_ProductId));
        // A restart makes the app read the ownership afresh, after which New Project opens the
        // form despite the limit.
        StartAsGuest();
        Assert.Contains("=== NewProjectPage", Run("tap New Project"));
    }

    [Fact]
    public void NewProject_Back_AsksOnlyWhenSomethingChanged()
    {
        StartAsGuest();
        // An untouched form goes back without asking.
        Assert.Contains("=== DashboardPage", Run("tap New Project", "tap Back"));

        // Changing only the rate is enough to count as an unsaved change.
        string screen = Run("tap New Project", "type Hourly Rate 12", "tap Back");
        Assert.Contains("*** Alert: \"Unsaved Changes\"", screen);
        Assert.Contains("=== NewProjectPage", Run("answer No"));
        Assert.Contains("=== DashboardPage", Run("tap Back", "answer Yes"));
        // Leaving with "Yes" discards the form, so the project list stays empty.
        Assert.Empty(phone.OnUi(() => App.app_controller.Projects));
    }

    [Fact]
    public void EditProject_FillsTheFields_AsksBeforeLosingChanges_AndUpdateShowsEverywhere()
    {
        string end = DateTime.Today.AddDays(5).ToString("yyyy-MM-dd");
        // The project ends in 5 days, so it starts as Active, and the edit page must show the End
        // Date.
        Seed(new ProjectModel { Id = "1_Site", Name = "Site", StartDate = DateTime.Today.AddDays(-9), EndDate = DateTime.Today.AddDays(5) });
        string screen = Run("tap item 1", "tap Edit Project");
        Assert.Contains("\"Edit Project\"", screen);
        // The trailing space ends the field's value, so "Site" must be the whole name.
        Assert.Contains("TextField \"Project Name\": Site ", screen);
        Assert.Contains("TextField \"Hourly Rate\": 0.00", screen);
        Assert.Contains($"\"End Date\": {end}", screen);
        // Back with no edits returns to the project page without a prompt.
        Assert.Contains("=== ViewProjectPage", Run("tap Back"));

        screen = Run("tap Edit Project", "type Project Name Site Uno", "tap Back");
        Assert.Contains("*** Alert: \"Unsaved Changes\"", screen);
        // "No" keeps the edits. Moving EndDate to yesterday then makes the project Finished once
        // it is updated.
        screen = Run("answer No", $"date EndDate_Picker {Yesterday}", "tap Update Project");
        Assert.Contains("=== ViewProjectPage", screen);
        Assert.Contains("\"Site Uno\"   #Lbl_ProjectName", screen);

        screen = Run("back");
        Assert.Matches("\"Finished\"\\s+\"Site Uno\"", screen);
        // The stored EndDate is exactly yesterday's date, with no time part.
        Assert.Equal(DateTime.Today.AddDays(-1), phone.OnUi(() => App.app_controller.Projects.Single().EndDate));
    }

    [Fact]
    public void DeleteProject_AfterConfirming_LeavesTheDevice_AndGoesBackToTheDashboard()
    {
        Seed(new ProjectModel { Id = "1_Doomed", Name = "Doomed" });
        // Delete lives on the edit page, which is the NewProjectPage reused.
        string screen = Run("tap item 1", "tap Edit Project", "tap Delete Project");
        Assert.Contains("*** Alert: \"Delete Project\" Are you sure want to delete Doomed?", screen);
        // Declining the prompt keeps the user on the edit page with the project intact.
        Assert.Contains("=== NewProjectPage", Run("answer No"));

        screen = Run("tap Delete Project", "answer Yes");
        Assert.Contains("=== DashboardPage", screen);
        Assert.Contains("\"No projects found\"", screen);
        // Reads projects.json from the app's data directory to prove the deletion reached the
        // device file.
        Assert.DoesNotContain("Doomed", phone.OnUi(() => File.ReadAllText(Path.Combine(FileSystem.AppDataDirectory, "projects.json"))));
    }

    [Fact]
    public void TappingACard_OpensThatProjectsPage()
    {
        Seed(new ProjectModel { Id = "1_A", Name = "Alpha" }, new ProjectModel { Id = "2_B", Name = "Beta" });
        // Cards are numbered in list order, so item 2 is "Beta".
        string screen = Run("tap item 2");
        Assert.Contains("=== ViewProjectPage", screen);
        Assert.Contains("\"Beta\"   #Lbl_ProjectName", screen);

        // New Project tapped while a card's page is opening: that tap's loading popup closes again
        Run("back");
        // Sets SelectedItem the way a card tap would, then calls the private New Project click
        // handler by reflection with a null sender, all in one UI step.
        phone.OnUi(() =>
        {
            var page = (DevSesh.Views.DashboardPage)Shell.Current.CurrentPage;
            page.SelectedItem = page.Projects[0];
            typeof(DevSesh.Views.DashboardPage).GetMethod("NewProject_Button_Clicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, [null, EventArgs.Empty]);
        });
        // Waits for the queued navigations and popups to finish.
        phone.Settle();
        // The card's page is the one that ends up open, and the handler's loading popup does not
        // stay behind.
        Assert.Contains("\"Alpha\"   #Lbl_ProjectName", phone.Screen());
        Assert.Empty(phone.OnUi(() => Popup.OpenPopups));
    }

    [Fact]
    public void DeveloperProfile_ChecksTheName_AsksBeforeLosingChanges_AndSavesToTheFlyoutHeader()
    {
        StartAsGuest();
        // An untouched profile goes back without a prompt.
        Assert.Contains("=== DashboardPage", Run("tap Profile", "tap Back"));

        // Saving with an empty name keeps the page open with the length message.
        string screen = Run("tap Profile", "tap Save and Close");
        Assert.Contains("=== EditDeveloperPage", screen);
        Assert.Contains("\"Minimum 1 characters\"", screen);
        // 35 letters are typed, but the field keeps 30. A start date 3 days ahead leaves
        // "Developer Since" at today.
        screen = Run("type Developer Name " + new string('a', 35), $"date StartDate_Picker {DateTime.Today.AddDays(3):yyyy-MM-dd}");
        Assert.Contains($"TextField \"Developer Name\": {new string('a', 30)}   #", screen);
        Assert.Contains($"\"Developer Since\": {Today}", screen);

        screen = Run("photo " + Logo(), "tap ProfilePic_Image", "type Developer Name Ada", "date StartDate_Picker 2020-05-01", "tap Back");
        Assert.Contains("*** Alert: \"Unsaved Changes\"", screen);
        screen = Run("answer No", "tap Save and Close", "menu");
        // The flyout header shows the picked picture, the saved name and "Guest" as the account.
        Assert.Matches("--- menu ---\\s+\\(tap area[^\n]*\\s+Image \\(picture\\)\\s+\"Ada\"\\s+\"Guest\"", screen);

        // Tapping the header name opens the profile filled with the saved values.
        screen = Run("tap Ada");
        Assert.Contains("TextField \"Developer Name\": Ada ", screen);
        Assert.Contains("\"Developer Since\": 2020-05-01", screen);

        // a redraw loads the picture again, and each load reads the whole image
        byte[][] loads = phone.OnUi(() => Enumerable.Range(0, 2).Select(_ =>
        {
            // Each pass asks the image source for a new stream and copies all of it into its own
            // buffer.
            var ms = new MemoryStream();
            ((StreamImageSource)((Image)Shell.Current.CurrentPage.FindByName("ProfilePic_Image")).Source).Stream(CancellationToken.None).Result.CopyTo(ms);
            return ms.ToArray();
        }).ToArray());
        // Both reads must equal the file bytes, so a second load is not left with an already-read
        // stream.
        Assert.Equal([File.ReadAllBytes(Logo()), File.ReadAllBytes(Logo())], loads);
        DeniedPhoto("ProfilePic_Image");
        // After the denied pick, Back leaves without a prompt, since nothing changed.
        Assert.Contains("=== DashboardPage", Run("tap Back"));
    }

    [Fact]
    public void SignedIn_NewProjectAndProfile_AreStoredForTheEmail_AndSyncedInTheBackground()
    {
        // Starts without the guest button, because this test signs up and then logs in.
        Start();
        Run("tap Need an account? Sign Up", "type Email dev@example.com", "type Password secret123",
            "type Signin_ConfirmPassword_Entry secret123", "tap Create Account", "tap Login");
        Run("tap New Project", "type Project Name Cloud", "tap Create Project", "tap Profile", "type Developer Name Grace", "tap Save and Close");
        // The signed-in email is kept in Preferences under "developer_email".
        Assert.Equal("dev@example.com", phone.OnUi(() => Preferences.Get("developer_email", null)));

        // This is the users folder inside the Firebase directory set in the base constructor.
        string users = Path.Combine(root, "firebase", "database", "users");
        // Concatenates every value.json that sits under a folder named node anywhere below users.
        // It returns "" while the folder does not exist yet.
        string Cloud(string node) => Directory.Exists(users) ? string.Concat(Directory.GetFiles(users, "value.json", SearchOption.AllDirectories)
            .Where(f => f.Contains(Path.DirectorySeparatorChar + node + Path.DirectorySeparatorChar)).Select(File.ReadAllText)) : "";
        // The sync runs in the background, so this polls every 100 ms for at most 50 tries (about
        // 5 s) until both values appear.
        for (int i = 0; i < 50 && !(Cloud("projects").Contains("Cloud") && Cloud("developer").Contains("Grace")); i++) Thread.Sleep(100);
        Assert.Contains("Cloud", Cloud("projects"));
        Assert.Contains("Grace", Cloud("developer"));
    }
}
