// The account jobs: sign in, remember me, sign up, reset password, guest, log out, delete account, offline, last sync.
using CommunityToolkit.Maui.Views;
using Firebase.Auth;
using Firebase.Database;
using Xunit;

namespace DevSesh.Tests;

/// <summary>
/// Each test makes accounts or cloud data through the same Firebase classes the app uses, drives
/// the app with script steps through Start and Run, and asserts on the screen text those calls
/// return.
/// </summary>
public class AccountTests : PhoneTest
{
    #region Helpers
    /// <summary>
    /// Account() registers these credentials and SignIn types them, so both always refer to the
    /// same account.
    /// </summary>
    const string Email = "ada@example.com", Password = "secret123";

    // an account made before the phone starts, as if made on another phone; returns its uid
    static string Account() =>
        new FirebaseAuthClient(new FirebaseAuthConfig()).CreateUserWithEmailAndPasswordAsync(Email, Password).Result.User.Uid;

    /// <summary>
    /// The URL only names the database. The node users/&lt;uid&gt; is read and written straight
    /// from the database folder, letting a test seed or inspect a user's cloud data without the
    /// app.
    /// </summary>
    static ChildQuery Cloud(string uid) => new FirebaseClient("https://devsesh.example.com/").Child("users").Child(uid);

    /// <summary>
    /// When remember is false, the third step is the plain "screen" command instead of checking
    /// RememberMe_CheckBox, so the step list keeps the same shape. The returned text is what Run
    /// gives back after Login is tapped.
    /// </summary>
    string SignIn(string password = Password, bool remember = false) =>
        Run("type Email " + Email, "type Password " + password, remember ? "check RememberMe_CheckBox" : "screen", "tap Login");

    /// <summary>
    /// Reads the controller's flag through phone.OnUi rather than from the test thread.
    /// </summary>
    bool SignedIn() => phone.OnUi(() => App.account_controller.UserLoggedIn);
    #endregion

    [Fact]
    public void SignIn_WithRememberMe_ShowsTheEmail_AndTheNextStartSignsInByItself()
    {
        Account();
        Assert.Contains("--- popup Popup_LoginPage", Start());
        Assert.Contains("=== DashboardPage", SignIn(remember: true));
        Assert.Contains("\"" + Email + "\"", Run("menu"));
        string screen = Run("tap Settings");
        Assert.Contains("\"" + Email + "\"", screen);
        Assert.Contains("[Logout]", screen);

        // A second Start restarts the app with the remembered user. It must land on the dashboard
        // with no login popup.
        screen = Start();
        Assert.Contains("=== DashboardPage", screen);
        Assert.DoesNotContain("popup", screen);
        Assert.True(SignedIn());
    }

    [Fact]
    public void SignIn_EmptyFieldsAndAWrongPasswordSignNobodyIn_WithoutRememberMeTheNextStartAsksAgain()
    {
        Account();
        Start();
        string screen = Run("tap Login");
        // Splitting on the message gives one more piece than there are matches. For example, "a
        // Minimum 1 characters b Minimum 1 characters" splits into 3 pieces, and 3 − 1 = 2, so
        // both Email and Password show the message.
        Assert.Equal(2, screen.Split("Minimum 1 characters").Length - 1);
        screen = SignIn("wrong");
        Assert.Contains("\"Incorrect Email/Password\"   #Error_Label", screen);
        // Typing non-empty text into a TextField re-runs DisplayValidation, which hides the
        // message once the length rule passes.
        Assert.DoesNotContain("Minimum 1 characters", screen);
        Assert.False(SignedIn());

        Assert.Contains("=== DashboardPage", SignIn());
        Assert.Contains("--- popup Popup_LoginPage", Start());
        Assert.False(SignedIn());
    }

    [Fact]
    public void SignUp_AMismatchedConfirmFails_ThenTheAccountIsMade_AndTheSameEmailAgainExists()
    {
        Start();
        Run("tap Need an account? Sign Up", "type Email " + Email, "type Password " + Password, "type Confirm Password other");
        string screen = Run("tap Create Account");
        Assert.Contains("\"Password does not match\"", screen);
        Assert.Contains("[Create Account]", screen);

        // The form stays open after the mismatch, so only the confirm field needs retyping.
        screen = Run("type Confirm Password " + Password, "tap Create Account");
        Assert.Contains("Toast: Successfully created account", screen);
        Assert.Contains("[Login]", screen);
        Assert.Contains("TextField \"Email\": " + Email, screen);
        Assert.Contains("=== DashboardPage", Run("tap Login"));

        // A second phone shares the same account storage. The one-letter password passes
        // CheckPassword, which only refuses empty ones, so the failure can only come from
        // EmailExists.
        Start("phone2");
        screen = Run("tap Need an account? Sign Up", "type Email " + Email, "type Password x", "type Confirm Password x", "tap Create Account");
        Assert.Contains("\"Email already exists\"   #Error_Label", screen);
    }

    [Fact]
    public void ForgotPassword_CarriesTheEmail_SendsTheLinkToAKnownOne_FailsForAnUnknownOne()
    {
        Account();
        Start();
        string screen = Run("type Email " + Email, "tap Forgot password?");
        Assert.Contains("TextField \"Email\": " + Email + "   #ForgotPassword_Email_Entry", screen);

        screen = Run("tap Send Reset Link");
        Assert.Contains("Toast: Success - Password Reset link sent to " + Email, screen);
        // After sending, the entry is cleared while the recorded email stays.
        Assert.Contains("TextField \"Email\":    #ForgotPassword_Email_Entry", screen);
        // ResetEmailsSent holds the trimmed, lowercased key. Email is already lowercase, so it
        // matches as written.
        Assert.Contains(Email, FirebaseAuthClient.ResetEmailsSent);

        screen = Run("type ForgotPassword_Email_Entry nobody@example.com", "tap Send Reset Link");
        Assert.Contains("\"Something went wrong, please try again.\"   #ForgotPassword_Email_Error_Label", screen);
        // An unknown email throws UnknownEmailAddress before anything is recorded, so it never
        // joins the list.
        Assert.DoesNotContain("nobody@example.com", FirebaseAuthClient.ResetEmailsSent);

        Assert.Contains("[Login]", Run("tap Back to Login"));
    }

    [Fact]
    public void Guest_TheNextStartGoesStraightInAsGuest()
    {
        StartAsGuest();
        string screen = Start();
        Assert.Contains("=== DashboardPage", screen);
        Assert.DoesNotContain("popup", screen);
        Assert.True(phone.OnUi(() => App.account_controller.LoggedInAsGuest));
        Assert.Contains("\"Guest\"", Run("menu"));
    }

    [Fact]
    public void Logout_AfterConfirming_LeavesAGuest()
    {
        Account();
        Start();
        SignIn(remember: true);
        Run("menu", "tap Settings");
        // Answering No must leave the user signed in and the Logout button in place.
        Assert.Contains("[Logout]", Run("tap Logout", "answer No"));
        Assert.True(SignedIn());

        string screen = Run("tap Logout", "answer Yes");
        Assert.Contains("\"Guest\"", screen);
        Assert.Contains("[Login]", screen);
        Assert.DoesNotContain("[Logout]", screen);
        Assert.False(SignedIn());
        Assert.Contains("\"Guest\"", Run("menu"));
        Assert.Contains("--- popup Popup_LoginPage", Start()); // the remembered user is forgotten
    }

    [Fact]
    public void DeleteAccount_OnlyDELETEDeletes_ItRemovesTheAccountAndItsCloudData()
    {
        string uid = Account();
        // Cloud data is seeded first so the test can prove deletion removes it. Wait blocks until
        // it is written.
        Cloud(uid).Child("last_sync").PutAsync(DateTime.Now).Wait();
        Start();
        SignIn();
        Run("menu", "tap Settings", "tap Delete Account");
        // The typed text must be exactly DELETE, so the lowercase word is refused.
        Assert.Contains("\"Entry does not match\"", Run("type Delete_Entry delete", "tap DeleteAccount_Button"));
        Assert.True(SignedIn());
        Assert.NotEqual("null", Cloud(uid).OnceAsJsonAsync().Result);

        string screen = Run("type Delete_Entry DELETE", "tap DeleteAccount_Button");
        Assert.Contains("Toast: Successfully deleted account", screen);
        Assert.Contains("[Login]", screen);
        Assert.DoesNotContain("[Delete Account]", screen);
        Assert.Equal(0, phone.OnUi(() => Popup.OpenPopups.Count));
        Assert.False(SignedIn());
        // OnceAsJsonAsync gives the text "null" once the node's folder is gone.
        Assert.Equal("null", Cloud(uid).OnceAsJsonAsync().Result);

        // The account was removed from the accounts file, so sign-in fails with
        // UnknownEmailAddress, which the page shows with the same message as a wrong password.
        Assert.Contains("\"Incorrect Email/Password\"", Run("tap Login", "type Email " + Email, "type Password " + Password, "tap Login"));
    }

    [Fact]
    public void Offline_SignInSignUpAndResetShowTheAlert_AndChangeNothing()
    {
        Account();
        Start();
        Run("offline");
        const string alert = "*** Alert: \"No Internet Connection\"";
        Assert.Contains(alert, SignIn());
        Assert.Contains("--- popup Popup_LoginPage", Run("answer OK"));
        Assert.False(SignedIn());

        Run("tap Need an account? Sign Up", "type Email new@example.com", "type Confirm Password " + Password);
        Assert.Contains(alert, Run("tap Create Account"));
        Run("answer OK");
        // A fresh client failing to sign in proves no account was created. ThrowsAny is used
        // because Wait wraps the failure in an AggregateException.
        Assert.ThrowsAny<Exception>(() => new FirebaseAuthClient(new FirebaseAuthConfig()).SignInWithEmailAndPasswordAsync("new@example.com", Password).Wait());

        // ResetEmailsSent is static and shared by every client in the process, so the test
        // compares counts before and after rather than the whole list.
        int sent = FirebaseAuthClient.ResetEmailsSent.Count;
        Run("tap Forgot password?");
        Assert.Contains(alert, Run("tap Send Reset Link"));
        Run("answer OK");
        Assert.Equal(sent, FirebaseAuthClient.ResetEmailsSent.Count);
    }

    [Fact]
    public void LastSync_SettingsShowsNoneThenTheUploadTime()
    {
        string uid = Account();
        Start();
        SignIn();
        Assert.Contains("\"No data uploaded yet\"", Run("menu", "tap Settings"));

        Run("tap Reset Color Scheme", "answer Yes"); // uploads in the background
        // Polls every 100 ms, up to 50 times (5 seconds), until the background upload writes
        // last_sync. The loop stops as soon as the node is no longer "null".
        for (int i = 0; i < 50 && Cloud(uid).Child("last_sync").OnceAsJsonAsync().Result == "null"; i++) Thread.Sleep(100);
        string screen = Run("menu", "tap Dashboard", "menu", "tap Settings");
        // The expected text uses the invariant culture's short month name, day and year, so it
        // matches regardless of the machine's language.
        Assert.Contains("\"Last sync: " + DateTime.Now.ToString("MMM d, yyyy", System.Globalization.CultureInfo.InvariantCulture), screen);
    }
}
