// Stand-in for the phone (host platform): starts DevSesh as the platform would, shows its window as text and takes typed commands.
using System.Globalization;
using System.Reflection;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using Plugin.MauiMTAdmob;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;

namespace DevSesh.Device;

public sealed class DeviceHost : IDisposable
{
    #region Start
    readonly UiThread ui = new();
    Phone phone; MauiApp maui_app; IServiceScope scope; MauiContext context; Window window;
    readonly List<Alert> alerts = new();
    readonly List<string> errors = new();
    int toasts_seen, ads_seen;
    bool disposed;

    Shell Shell => window?.Page as Shell;
    Page CurrentPage => Shell?.CurrentPage ?? window?.Page;

    public static DeviceHost Start(string deviceFolder)
    {
        Environment.SetEnvironmentVariable("DEVSESH_DEVICE_DIR", deviceFolder);
        // callers (tests) wait on pool threads: spare ones let the app's short Task.Delay timers fire while the host settles
        ThreadPool.GetMinThreads(out int workers, out int io);
        ThreadPool.SetMinThreads(Math.Max(workers, 8), io);
        var host = new DeviceHost();
        try { host.OnUi(() => host.Boot(deviceFolder)); }
        catch { host.ui.Stop(); throw; }
        host.Settle();
        return host;
    }

    // What the platform does: the app from MauiProgram, its window with a MauiContext and an empty handler, activated
    void Boot(string folder)
    {
        DispatcherProvider.SetCurrent(ui);
        phone = new Phone(folder, ui);
        Mark();
        maui_app = MauiProgram.CreateMauiApp();
        scope = maui_app.Services.CreateScope();
        context = new MauiContext(new PhoneServices(scope.ServiceProvider, AlertSink.Create(this)));
        var app = maui_app.Services.GetRequiredService<IApplication>();
        window = (Window)app.CreateWindow(new ActivationState(context));
        window.Handler = new PhoneHandler(context);
        ((IWindow)window).Created();
        ((IWindow)window).Activated();
        if (Shell != null) Shell.Navigated += (_, _) => Realize();
        Realize();
    }

    // Gives the shown page a handler and creates the Shell's templated content, as the platform's renderers do
    void Realize()
    {
        if (window?.Page == null) return;
        Attach(window.Page);
        if (Shell?.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content && content.Page == null) content.GetOrCreateContent();
        if (Shell?.CurrentPage is Page page) { Attach(page); page.SendAppearing(); }
    }

    void Attach(VisualElement view) { if (view.Handler == null) view.Handler = new PhoneViewHandler(context); }

    // toasts, ads and errors shown before now are old news
    void Mark()
    {
        toasts_seen = Toast.Shown.Count;
        ads_seen = CrossMauiMTAdmob.InterstitialsShown.Count;
        errors.Clear();
    }
    #endregion

    #region Host API (tests)
    public T OnUi<T>(Func<T> f) => ui.Invoke(f);
    public void OnUi(Action a) => ui.Invoke(() => { a(); return 0; });

    // Pumps the UI queue until pending work and short delays are done
    public void Settle()
    {
        ui.Settle();
        OnUi(Realize);
        ui.Settle(100);
    }

    public string Screen() => OnUi(() => { Realize(); return Render().ToString(); });

    // Runs one typed command and returns the screen once the app has settled
    public string Run(string command)
    {
        string note;
        try { note = OnUi(() => { Mark(); Realize(); return Execute(command.Trim()); }); }
        catch (Exception ex) { note = $"! {ex.GetType().Name}: {ex.Message}"; }
        Settle();
        return (note == null ? "" : note + Environment.NewLine) + Screen();
    }

    public void Dispose()
    {
        if (disposed) return;
        disposed = true;
        try
        {
            OnUi(() =>
            {
                foreach (var popup in Popup.OpenPopups.Reverse()) popup.Close();
                var w = (IWindow)window;
                w.Deactivated(); w.Stopped(); w.Destroying();
                scope.Dispose(); maui_app.Dispose();
                ui.Halted = true;
            });
        }
        catch (Exception) { } // the app goes away either way
        ui.Stop();
    }
    #endregion

    #region Screen
    TextScreen Render()
    {
        var screen = new TextScreen();
        var page = CurrentPage;
        var popups = Popup.OpenPopups.ToList();
        bool menu = Shell?.FlyoutIsPresented == true;
        screen.Draw(page, $"=== {page?.GetType().Name}{(string.IsNullOrEmpty(page?.Title) ? "" : " \"" + page.Title + "\"")} ===", popups.Count == 0 && !menu);
        for (int i = 0; i < popups.Count; i++) screen.Draw(popups[i], $"--- popup {popups[i].GetType().Name} ---", i == popups.Count - 1 && !menu);
        var items = MenuItems();
        if (menu)
        {
            screen.Draw(((IShellController)Shell).FlyoutHeader, "--- menu ---", true);
            foreach (var (item, title) in items) screen.Entry(item, title);
        }
        else if (popups.Count == 0 && items.Count > 0 && Shell.FlyoutBehavior == FlyoutBehavior.Flyout) screen.Line("(menu: `menu` opens " + string.Join(", ", items.Select(i => i.title)) + ")");
        foreach (var alert in alerts.Take(1))
            screen.Line($"*** Alert: \"{alert.Title}\" {alert.Message}  {string.Join(" ", alert.Buttons.Select(b => "[" + b + "]"))}");
        foreach (string toast in Toast.Shown.Skip(toasts_seen)) screen.Line("Toast: " + toast);
        foreach (string ad in CrossMauiMTAdmob.InterstitialsShown.Skip(ads_seen)) screen.Line("Ad shown: interstitial " + ad);
        if (phone.Clipboard.HasText) screen.Line("Clipboard: " + phone.Clipboard.Text);
        if (!phone.Connectivity.Online) screen.Line("(offline)");
        while (ui.Errors.TryDequeue(out var ex)) errors.Add($"! App error: {ex.GetType().Name}: {ex.Message}");
        errors.ForEach(screen.Line);
        return screen;
    }

    List<(Element item, string title)> MenuItems() => Shell == null ? [] :
        ((IShellController)Shell).GenerateFlyoutGrouping().SelectMany(g => g)
        .Select(e => (e, e is BaseShellItem b ? b.Title : (e as MenuItem)?.Text)).Where(i => !string.IsNullOrEmpty(i.Item2)).ToList();
    #endregion

    #region Commands
    const string Help = "Commands: tap <name or text>, type <name or title> <text>, pick <name> <item>, date <name> <yyyy-MM-dd>, time <name> <HH:mm>, slide <name> <value>, check <name>, answer <button>, photo <file>, back, menu, offline, online, screen, quit";

    string Execute(string line)
    {
        int space = line.IndexOf(' ');
        string verb = (space < 0 ? line : line[..space]).ToLowerInvariant(), rest = space < 0 ? "" : line[(space + 1)..].Trim();
        switch (verb)
        {
            case "": case "screen": return null;
            case "help": return Help;
            case "offline": phone.Connectivity.Set(false); return "The phone is offline.";
            case "online": phone.Connectivity.Set(true); return "The phone is online.";
            case "photo":
                if (!File.Exists(rest)) return $"No file '{rest}'.";
                return "The photo picker will give " + (phone.MediaPicker.NextPhoto = Path.GetFullPath(rest));
            case "answer": return Answer(rest);
            case "back": return Back();
        }
        if (alerts.Count > 0) return "An alert is open: answer it first (answer <button>).";
        if (verb == "menu")
        {
            if (MenuItems().Count == 0) return "The app has no menu.";
            if (Popup.OpenPopups.Count > 0) return "Menu does nothing while a popup is open.";
            Shell.FlyoutIsPresented = true;
            return null;
        }
        var screen = Render();
        if (verb == "tap") return screen.Find(rest) is Shown tapped ? Tap(tapped) : NotFound(rest);
        if (verb == "check") return screen.Find(rest, e => e is CheckBox) is Shown box ? Tap(box) : NotFound(rest);
        // the value commands: the longest leading words name the view, the rest is its value
        string property = verb switch { "type" => "Text", "pick" => "SelectedIndex", "date" => "Date", "time" => "Time", "slide" => "Value", _ => null };
        if (property == null) return $"Unknown command '{verb}'. {Help}";
        var (view, value) = screen.FindPrefix(rest, e => (e is InputView or Picker or DatePicker or TimePicker or Slider || TextScreen.IsField(e)) && e.GetType().GetProperty(property) != null);
        if (view == null) return $"Nothing on the screen is named by the start of '{rest}': nothing changed.";
        var inv = CultureInfo.InvariantCulture;
        object parsed = verb switch
        {
            "type" => value,
            "pick" => ((Picker)view.View).Items.ToList().FindIndex(i => string.Equals(i, value, StringComparison.OrdinalIgnoreCase)) is int i and >= 0 ? i : null,
            "date" => DateTime.TryParseExact(value, "yyyy-MM-dd", inv, DateTimeStyles.None, out var d) ? d : null,
            "time" => TimeSpan.TryParseExact(value, @"h\:mm", inv, out var t) ? t : null,
            _ => double.TryParse(value, NumberStyles.Float, inv, out double n) ? n : null,
        };
        if (parsed == null) return $"'{value}' does not fit {view.Name ?? view.Text} (see help): nothing changed.";
        view.View.GetType().GetProperty(property).SetValue(view.View, parsed);
        return null;
    }

    static string NotFound(string name) => $"Nothing named '{name}' on the screen: nothing changed.";
    static readonly MethodInfo send_tapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic);

    string Tap(Shown shown)
    {
        var view = shown.View;
        if (view is VisualElement { IsEnabled: false }) return $"'{shown.Name ?? shown.Text}' is disabled.";
        switch (view)
        {
            case Button button: button.SendClicked(); return null;
            case CheckBox box: box.IsChecked = !box.IsChecked; return null;
            case BaseShellItem or MenuItem:
                Shell.FlyoutIsPresented = false;
                ((IShellController)Shell).OnFlyoutItemSelected(view);
                return null;
        }
        // a tap gesture on the view or one of its parents (up to the list item)
        for (var e = view; e != null && e is not Page && e != shown.List; e = e.Parent)
            if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
            {
                send_tapped.Invoke(tap, [v, null]);
                return null;
            }
        if (shown.List is SelectableItemsView { SelectionMode: SelectionMode.Single } list)
        {
            list.SelectedItem = shown.Item;
            return null;
        }
        return $"'{shown.Name ?? shown.Text}' does not respond to taps.";
    }

    string Back()
    {
        if (alerts.Count > 0) return alerts[0].Cancel == null ? "The alert cannot be dismissed: answer it." : Answer(alerts[0].Cancel);
        if (Shell?.FlyoutIsPresented == true) { Shell.FlyoutIsPresented = false; return null; }
        if (Popup.OpenPopups.Count > 0) return "Back does nothing while a popup is open.";
        // When nothing handles back, this only reports it and stays, where Android would leave the
        // app.
        return window.Page.SendBackButtonPressed() ? null : "Back would leave the app: nothing to go back to.";
    }
    #endregion

    #region Alerts
    sealed record Alert(string Title, string Message, string[] Buttons, string Cancel, Action<string> Answer);

    string Answer(string button)
    {
        if (alerts.Count == 0) return "No alert is open.";
        var alert = alerts[0];
        string chosen = alert.Buttons.FirstOrDefault(b => string.Equals(b, button.Trim(), StringComparison.OrdinalIgnoreCase));
        if (chosen == null) return $"The alert has no button '{button}': {string.Join(", ", alert.Buttons)}.";
        alerts.RemoveAt(0);
        alert.Answer(chosen);
        return null;
    }

    // DisplayAlert requests from the app (the only kind it makes); they wait for `answer`
    internal void Request(object arguments)
    {
        // Only alerts are taken; action sheets and prompts throw NotSupportedException here,
        // unlike MAUI, which shows them as platform dialogs.
        var a = arguments as AlertArguments ?? throw new NotSupportedException(arguments?.GetType().Name);
        alerts.Add(new(a.Title, a.Message, new[] { a.Accept, a.Cancel }.Where(b => b != null).ToArray(), a.Cancel, b => a.SetResult(a.Accept != null && b == a.Accept)));
    }
    #endregion
}

#region Platform parts
// Controls' alert subscription interface (IAlertManagerSubscription) is internal: a DispatchProxy implements it
class AlertSink : DispatchProxy
{
    internal static readonly Type Interface = typeof(Page).Assembly.GetType("Microsoft.Maui.Controls.Platform.IAlertManagerSubscription");
    DeviceHost host;

    internal static object Create(DeviceHost host)
    {
        var sink = (AlertSink)DispatchProxy.Create(Interface, typeof(AlertSink));
        sink.host = host;
        return sink;
    }

    protected override object Invoke(MethodInfo method, object[] args)
    {
        if (args?.Length == 2 && method.Name != "OnPageBusy") host.Request(args[1]);
        return null;
    }
}

// The app's services, plus the alert subscription
sealed class PhoneServices(IServiceProvider inner, object alert_sink) : IKeyedServiceProvider
{
    public object GetService(Type type) => type == AlertSink.Interface ? alert_sink : inner.GetService(type);
    public object GetKeyedService(Type type, object key) => ((IKeyedServiceProvider)inner).GetKeyedService(type, key);
    public object GetRequiredKeyedService(Type type, object key) => ((IKeyedServiceProvider)inner).GetRequiredKeyedService(type, key);
}

// Empty handlers: the element is on the phone, with the window's MauiContext, and draws nothing
sealed class PhoneHandler : ElementHandler<IElement, object>, IWindowHandler
{
    public PhoneHandler(IMauiContext context) : base(new PropertyMapper<IElement, PhoneHandler>()) => SetMauiContext(context);
    /// <summary>
    /// The platform element is a bare object, so nothing is drawn, unlike MAUI's platform handlers,
    /// which create a native window.
    /// </summary>
    protected override object CreatePlatformElement() => new();
    IWindow IWindowHandler.VirtualView => (IWindow)VirtualView;
}

sealed class PhoneViewHandler : ViewHandler<IView, object>
{
    public PhoneViewHandler(IMauiContext context) : base(new PropertyMapper<IView, PhoneViewHandler>()) => SetMauiContext(context);
    /// <summary>
    /// Each view also gets a bare object instead of the native control that MAUI's handlers create.
    /// </summary>
    protected override object CreatePlatformView() => new();
}
#endregion
