// Stand-in for the CommunityToolkit.Maui package, which NuGet does not serve here: the toast's interface and duration.
namespace CommunityToolkit.Maui.Core;

public enum ToastDuration { Short, Long }

public interface IToast
{
    Task Show(CancellationToken token = default);
}
