// Stand-in for the CommunityToolkit.Maui package, which NuGet does not serve here: toasts are recorded so the host can print them.
namespace CommunityToolkit.Maui.Alerts;

#region Using
using CommunityToolkit.Maui.Core;
#endregion

public class Toast : IToast
{
    #region Properties
    private static readonly List<string> shown = new();
    public string Text { get; private init; }
    public ToastDuration Duration { get; private init; }
    public double TextSize { get; private init; }

    // Texts shown so far, in order
    public static IReadOnlyList<string> Shown { get { lock (shown) return shown.ToArray(); } }
    public static event EventHandler ToastShown;
    #endregion

    #region Methods
    public static IToast Make(string text, ToastDuration duration = ToastDuration.Short, double textSize = 14) => new Toast { Text = text, Duration = duration, TextSize = textSize };

    public Task Show(CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        lock (shown) shown.Add(Text);
        ToastShown?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }
    #endregion
}
