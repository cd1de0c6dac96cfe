// Stand-in for the Firebase.Auth.Providers part of the Firebase package, which NuGet does not serve here: only names the sign-in kind; nothing calls the network.
namespace Firebase.Auth.Providers;

public abstract class FirebaseAuthProvider
{
}

// Email/password sign-in, the only kind the stand-in keeps
public class EmailProvider : FirebaseAuthProvider
{
}
