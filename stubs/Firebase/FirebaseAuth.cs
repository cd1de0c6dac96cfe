// Stand-in for the Firebase.Auth part of the Firebase package, which NuGet does not serve here: a plain email/password sign-in kept in a local folder; nothing calls the network.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Firebase.Auth.Providers;

namespace Firebase.Auth;

#region Config, user and errors
public class FirebaseAuthConfig
{
    public string ApiKey { get; set; }
    public string AuthDomain { get; set; }
    public FirebaseAuthProvider[] Providers { get; set; }
}

public class UserInfo
{
    public string Uid { get; set; }
    public string Email { get; set; }
}

public class UserCredential
{
    public User User { get; set; }
}

public class User
{
    internal FirebaseAuthClient client;

    public string Uid => Info.Uid;
    public UserInfo Info { get; set; }

    // Removes the account and signs it out
    public Task DeleteAsync() => client.DeleteAccount(this);
}

public enum AuthErrorReason
{
    Undefined,
    WrongPassword,
    UnknownEmailAddress,
    EmailExists,
    InvalidEmailAddress,
    WeakPassword,
    MissingEmail,
    MissingPassword
}

public class FirebaseAuthHttpException : Exception
{
    public AuthErrorReason Reason { get; }

    public FirebaseAuthHttpException(AuthErrorReason reason, string message) : base(message + " (" + reason + ")")
    {
        Reason = reason;
    }
}
#endregion

public class FirebaseAuthClient
{
    #region Storage
    // One account per lowercased email: uid and a SHA-256 hash of uid + password
    class Account
    {
        public string Uid { get; set; }
        public string PasswordHash { get; set; }
    }

    static readonly object storage_lock = new object();
    static readonly List<string> reset_emails = new List<string>();

    readonly string auth_folder;

    public User User { get; private set; }

    // Emails a password reset was sent to, oldest first
    public static IReadOnlyList<string> ResetEmailsSent { get { lock (storage_lock) return reset_emails.ToArray(); } }

    /// <summary>
    /// The config is ignored in this stub: ApiKey, AuthDomain and Providers choose nothing, and
    /// every client shares the folder read from DEVSESH_FIREBASE_DIR. In Firebase, requests go to
    /// the project the API key names.
    /// </summary>
    public FirebaseAuthClient(FirebaseAuthConfig config)
    {
        string root = Environment.GetEnvironmentVariable("DEVSESH_FIREBASE_DIR");
        if (string.IsNullOrWhiteSpace(root))
            root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DevSesh", "firebase");
        auth_folder = Path.Combine(root, "auth");
    }

    string AccountsFile => Path.Combine(auth_folder, "accounts.json");

    Dictionary<string, Account> LoadAccounts() =>
        File.Exists(AccountsFile) ? JsonSerializer.Deserialize<Dictionary<string, Account>>(File.ReadAllText(AccountsFile)) : new Dictionary<string, Account>();

    void SaveAccounts(Dictionary<string, Account> accounts)
    {
        Directory.CreateDirectory(auth_folder);
        File.WriteAllText(AccountsFile, JsonSerializer.Serialize(accounts));
    }

    static string Hash(string uid, string password) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(uid + ":" + password)));

    // Lowercased, trimmed email; refuses an empty one
    static string Key(string email)
    {
        if (string.IsNullOrWhiteSpace(email)) throw new FirebaseAuthHttpException(AuthErrorReason.MissingEmail, "An email is required.");
        return email.Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Only an empty password is refused here. Firebase also refuses one shorter than six
    /// characters, with WeakPassword, which this stub never throws.
    /// </summary>
    static void CheckPassword(string password)
    {
        if (string.IsNullOrEmpty(password)) throw new FirebaseAuthHttpException(AuthErrorReason.MissingPassword, "A password is required.");
    }

    UserCredential SignIn(string key, Account account)
    {
        User = new User { client = this, Info = new UserInfo { Uid = account.Uid, Email = key } };
        return new UserCredential { User = User };
    }
    #endregion

    #region Sign in / create / reset / sign out
    public async Task<UserCredential> SignInWithEmailAndPasswordAsync(string email, string password)
    {
        string key = Key(email);
        CheckPassword(password);
        lock (storage_lock)
        {
            if (!LoadAccounts().TryGetValue(key, out Account account))
                throw new FirebaseAuthHttpException(AuthErrorReason.UnknownEmailAddress, "No account has this email.");
            if (account.PasswordHash != Hash(account.Uid, password))
                throw new FirebaseAuthHttpException(AuthErrorReason.WrongPassword, "The password is wrong.");
            return SignIn(key, account);
        }
    }

    // Like Firebase, the new user is signed in
    public async Task<UserCredential> CreateUserWithEmailAndPasswordAsync(string email, string password, string displayName = null)
    {
        // The displayName argument is dropped in this stub. Firebase sets it as the new user's
        // display name.
        string key = Key(email);
        CheckPassword(password);
        if (!key.Contains('@')) throw new FirebaseAuthHttpException(AuthErrorReason.InvalidEmailAddress, "The email is not valid.");
        lock (storage_lock)
        {
            var accounts = LoadAccounts();
            if (accounts.ContainsKey(key))
                throw new FirebaseAuthHttpException(AuthErrorReason.EmailExists, "An account already has this email.");
            string uid = Guid.NewGuid().ToString("N");
            var account = accounts[key] = new Account { Uid = uid, PasswordHash = Hash(uid, password) };
            SaveAccounts(accounts);
            return SignIn(key, account);
        }
    }

    // No mail leaves here: the reset is recorded in ResetEmailsSent and auth/reset_emails.log
    public async Task ResetEmailPasswordAsync(string email)
    {
        string key = Key(email);
        lock (storage_lock)
        {
            if (!LoadAccounts().ContainsKey(key))
                throw new FirebaseAuthHttpException(AuthErrorReason.UnknownEmailAddress, "No account has this email.");
            reset_emails.Add(key);
            Directory.CreateDirectory(auth_folder);
            File.AppendAllText(Path.Combine(auth_folder, "reset_emails.log"), DateTime.Now.ToString("s") + " " + key + Environment.NewLine);
        }
    }

    public void SignOut() => User = null;

    internal async Task DeleteAccount(User user)
    {
        lock (storage_lock)
        {
            var accounts = LoadAccounts();
            if (accounts.TryGetValue(user.Info.Email, out Account account) && account.Uid == user.Uid)
            {
                accounts.Remove(user.Info.Email);
                SaveAccounts(accounts);
            }
        }
        if (User?.Uid == user.Uid) SignOut();
    }
    #endregion
}
