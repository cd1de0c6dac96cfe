/*
 * Builds the MAUI app: App as the application, the toolkit, the UraniumUI Material and AdMob
 * plugins, and one FirebaseAuthClient for email and password sign-in. The client is registered as
 * a singleton, so every resolve gets the same instance.
 */
namespace DevSesh;

#region Using
using CommunityToolkit.Maui;
using Firebase.Auth;
using Firebase.Auth.Providers;
using Microsoft.Extensions.DependencyInjection;
using Plugin.MauiMTAdmob;
using UraniumUI;
#endregion

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .UseUraniumUI()
            .UseUraniumUIMaterial()
            .UseMauiMTAdmob();

        // firebase sign-in, App takes it in its constructor (placeholder keys)
        builder.Services.AddSingleton(new FirebaseAuthClient(new FirebaseAuthConfig
        {
            ApiKey = "placeholder-api-key",
            AuthDomain = "devsesh.example.com",
            Providers = new FirebaseAuthProvider[] { new EmailProvider() }
        }));

        return builder.Build();
    }
}
