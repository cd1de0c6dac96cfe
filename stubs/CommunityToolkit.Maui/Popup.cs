// Stand-in for the CommunityToolkit.Maui package, which NuGet does not serve here: popups kept in a list the host draws over the page.
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]

namespace CommunityToolkit.Maui.Views;

public class Popup : ContentView
{
    #region Properties
    public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(Popup), Colors.White);
    public static readonly BindableProperty SizeProperty = BindableProperty.Create(nameof(Size), typeof(Size), typeof(Popup), default(Size));
    public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    public Size Size { get => (Size)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }

    private static readonly List<Popup> open_popups = new();
    private TaskCompletionSource<object> result_source;

    // Open popups, oldest first
    public static IReadOnlyList<Popup> OpenPopups { get { lock (open_popups) return open_popups.ToArray(); } }
    public static event EventHandler OpenPopupsChanged;
    #endregion

    #region Methods
    // Opens over the page (never pushed): the task ends with the result given to Close
    internal Task<object> Open(Page page)
    {
        lock (open_popups)
        {
            if (open_popups.Contains(this)) return result_source.Task;
            result_source = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            open_popups.Add(this);
        }
        Parent = page;
        OpenPopupsChanged?.Invoke(this, EventArgs.Empty);
        return result_source.Task;
    }

    // Closing a popup that is not open does nothing
    public void Close(object result = null)
    {
        TaskCompletionSource<object> source;
        lock (open_popups)
        {
            if (!open_popups.Remove(this)) return;
            source = result_source;
        }
        OpenPopupsChanged?.Invoke(this, EventArgs.Empty);
        source.TrySetResult(result);
    }

    public Task CloseAsync(object result = null, CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        Close(result);
        return Task.CompletedTask;
    }
    #endregion
}

public static class PopupExtensions
{
    public static void ShowPopup(this Page page, Popup popup) => popup.Open(page);

    public static Task<object> ShowPopupAsync(this Page page, Popup popup, CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        return popup.Open(page);
    }
}
