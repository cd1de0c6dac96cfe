// Stand-in for the CommunityToolkit.Maui package, which NuGet does not serve here: nothing to register, the popups and toasts need no services.
namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
}
