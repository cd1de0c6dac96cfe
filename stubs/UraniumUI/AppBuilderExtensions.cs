// Stand-in for the UraniumUI package, which NuGet does not serve here: nothing to register, the fields need no services or handlers.
namespace UraniumUI;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseUraniumUI(this MauiAppBuilder builder) => builder;
    public static MauiAppBuilder UseUraniumUIMaterial(this MauiAppBuilder builder) => builder;
}
