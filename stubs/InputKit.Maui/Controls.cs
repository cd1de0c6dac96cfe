// Stand-in for the InputKit.Maui package, which NuGet does not serve here: the XAML names this namespace, DevSesh uses none of its controls.
namespace InputKit.Shared.Controls;

internal static class ControlsNamespace { }
