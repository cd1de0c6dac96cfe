/*
 * Tracks whether someone is signed in to Firebase with an email and password or is using the app
 * as a guest, and moves the user's data between the device and a per-user Realtime Database node.
 * Signing in keeps the Firebase User; each data method copies it into a local first and returns
 * early when there is none. LoadData replaces the device's projects, developer and colours with
 * the cloud's through AppController. SyncData uploads them, then a last_sync time, one upload at a
 * time. Logout clears the in-memory state, the remembered credentials in SecureStorage and the
 * auth client's session.
 */
namespace DevSesh.Controllers;

#region Using
using DataLibrary.Controllers;
using DataLibrary.Models;
using Firebase.Auth;
using Firebase.Database;
#endregion

public class AccountController
{
    #region Properties
    public string Email { get; set; }
    public string Password { get; set; }
    public bool UserLoggedIn { get; set; }
    public bool LoggedInAsGuest { get; set; }

    // the email when signed in, "Guest" as guest, "" otherwise
    public string Display_Email => UserLoggedIn ? Email : LoggedInAsGuest ? "Guest" : "";

    /// <summary>
    /// Empty unless signed in; the time uses the invariant culture as abbreviated month, day, year
    /// and a 12-hour clock.
    /// </summary>
    public string Display_LastSync
    {
        get
        {
            if (!UserLoggedIn) return "";
            if (last_sync == null) return "No data uploaded yet";
            return "Last sync: " + last_sync.Value.ToString("MMM d, yyyy h:mm tt", System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    private readonly AppController app_controller;
    private readonly FirebaseClient firebase_client;
    /// <summary>
    /// Null for guests and after Logout; the methods read it into a local before awaiting, so a
    /// Logout during a call does not null it halfway through.
    /// </summary>
    private User firebase_user;
    private DateTime? last_sync;

    // one upload at a time, each one writes what the device holds at its turn
    private static readonly SemaphoreSlim sync_lock = new(1, 1);
    #endregion

    public AccountController(AppController appController)
    {
        app_controller = appController;
        firebase_client = new FirebaseClient("https://devsesh.example.com/");
    }

    #region Login / Logout
    // a failed sign-in throws FirebaseAuthHttpException up to the caller
    public async Task Login_AsUser(string email, string password)
    {
        // If this throws, none of the assignments below run, so the previous sign-in state is
        // kept.
        UserCredential credential = await App.auth_client.SignInWithEmailAndPasswordAsync(email, password);

        firebase_user = credential.User;
        Email = email;
        Password = password;
        UserLoggedIn = true;
        LoggedInAsGuest = false;
    }

    public Task Login_AsGuest()
    {
        firebase_user = null;
        last_sync = null;
        UserLoggedIn = false;
        LoggedInAsGuest = true;
        return Task.CompletedTask;
    }

    // the new user is signed out again, the popup goes back to login
    public async Task CreateAccount(string email, string password)
    {
        await App.auth_client.CreateUserWithEmailAndPasswordAsync(email, password);
        App.auth_client.SignOut();
    }

    public void Logout()
    {
        firebase_user = null;
        last_sync = null;
        UserLoggedIn = false;
        LoggedInAsGuest = false;
        Email = null;
        Password = null;

        // forget the remembered user
        SecureStorage.Remove("remember_me");
        SecureStorage.Remove("user_email");
        SecureStorage.Remove("user_password");

        App.auth_client.SignOut();
    }

    // deletes the user's data and the account
    public async Task DeleteAccount()
    {
        User user = firebase_user;
        // Guests and signed-out users have no account here, so nothing is deleted.
        if (user == null) return;

        // The data node is deleted first; if that delete throws, the account is left in place.
        await UserNode(user).DeleteAsync();
        await user.DeleteAsync();
    }
    #endregion

    #region Data
    // the user's node: users/{uid}
    private ChildQuery UserNode(User user) => firebase_client.Child("users").Child(user.Uid);

    public async Task LoadData_LastSync()
    {
        // Reset first, so a guest or signed-out user never sees an earlier account's time.
        last_sync = null;
        User user = firebase_user;
        if (!UserLoggedIn || user == null) return;

        // A node that was never written reads as null, which Display_LastSync shows as no data
        // uploaded yet.
        last_sync = await UserNode(user).Child("last_sync").OnceSingleAsync<DateTime?>();
    }

    // the cloud's data replaces the device's; nothing in the cloud leaves the device as it is
    public async Task LoadData()
    {
        User user = firebase_user;
        if (!UserLoggedIn || user == null) return;

        ChildQuery user_node = UserNode(user);
        // All three reads finish before anything on the device changes, so a failed read leaves
        // the device untouched.
        List<ProjectModel> projects = await user_node.Child("projects").OnceSingleAsync<List<ProjectModel>>();
        DeveloperModel developer = await user_node.Child("developer").OnceSingleAsync<DeveloperModel>();
        Dictionary<string, string> colors = await user_node.Child("colors").OnceSingleAsync<Dictionary<string, string>>();

        // Each part is replaced only when the cloud holds it; the other parts keep the device's
        // values.
        if (projects != null)
        {
            app_controller.Projects = projects;
            await app_controller.SaveProjects_ToDevice();
        }

        if (developer != null)
        {
            app_controller.Developer = developer;
            // Stores the developer under the signed-in account's email.
            app_controller.UpdateDeveloper(Email);
        }

        if (colors != null)
        {
            foreach (var color in colors)
                app_controller.SaveAppColor(color.Key, color.Value);
        }
    }

    // uploads the device's data, signed-in users only (runs on pool threads: no views here)
    public async Task SyncData()
    {
        User user = firebase_user;
        if (!UserLoggedIn || user == null) return;

        // Waiting here keeps two syncs from interleaving their writes.
        await sync_lock.WaitAsync();
        try
        {
            ChildQuery user_node = UserNode(user);
            // Taken before the uploads start, so last_sync records when the upload began, not when
            // it ended.
            DateTime sync_time = DateTime.Now;

            // Each PutAsync replaces the whole node with the value it is given.
            await user_node.Child("projects").PutAsync(app_controller.Projects);
            await user_node.Child("developer").PutAsync(app_controller.Developer);
            await user_node.Child("colors").PutAsync(new Dictionary<string, string>
            {
                { "color_projects", app_controller.ColorProfile.Projects.ToArgbHex() },
                { "color_sessions", app_controller.ColorProfile.Sessions.ToArgbHex() },
                { "color_tasks", app_controller.ColorProfile.Tasks.ToArgbHex() }
            });
            // Written last, so the cloud's last_sync moves only after the three data writes have
            // succeeded; a throw also leaves the local last_sync unchanged.
            await user_node.Child("last_sync").PutAsync(sync_time);

            last_sync = sync_time;
        }
        finally
        {
            // Released in finally, so a failed upload does not block every later sync.
            sync_lock.Release();
        }
    }
    #endregion
}
