// Stand-in for the phone (host platform): the MAUI Essentials that throw on plain net10.0, kept in the device folder.
using System.Globalization;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel.DataTransfer;

#pragma warning disable CS0612 // named font sizes are obsolete, yet XAML still asks for them
namespace DevSesh.Device;

#region Install
sealed class Phone
{
    public readonly PhoneConnectivity Connectivity = new();
    public readonly PhoneMediaPicker MediaPicker = new();
    public readonly PhoneClipboard Clipboard = new();

    // Sets every stand-in through the facades' internal SetDefault/SetCurrent
    public Phone(string folder, UiThread ui)
    {
        Set(typeof(FileSystem), "SetCurrent", new PhoneFileSystem(folder)); // makes the folder
        Set(typeof(Preferences), "SetDefault", new PhonePreferences(new JsonStore(Path.Combine(folder, "preferences.json"))));
        Set(typeof(SecureStorage), "SetDefault", new PhoneSecureStorage(new JsonStore(Path.Combine(folder, "secure_storage.json"))));
        Set(typeof(Microsoft.Maui.Networking.Connectivity), "SetCurrent", Connectivity);
        Set(typeof(DeviceDisplay), "SetCurrent", new PhoneDisplay());
        Set(typeof(DeviceInfo), "SetCurrent", new PhoneInfo());
        Set(typeof(Microsoft.Maui.Media.MediaPicker), "SetDefault", MediaPicker);
        Set(typeof(Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard), "SetDefault", Clipboard);
        Set(typeof(AppInfo), "SetCurrent", new PhoneAppInfo());
        Set(typeof(MainThread), "SetCustomImplementation", (Func<bool>)(() => ui.OnThread), (Action<Action>)ui.Enqueue);
        DependencyService.RegisterSingleton<Microsoft.Maui.Controls.Internals.IFontNamedSizeService>(new PhoneFontSizes());
    }

    static void Set(Type facade, string method, params object[] arguments) =>
        facade.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, arguments);
}
#endregion

#region Storage
// A JSON file of string values; thread-safe
sealed class JsonStore(string path)
{
    readonly Dictionary<string, string> values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new();

    public string Get(string key) { lock (values) return values.GetValueOrDefault(key); }

    public bool Set(string key, string value)
    {
        lock (values)
        {
            bool had = values.Remove(key);
            if (value != null) values[key] = value;
            File.WriteAllText(path, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
            return had;
        }
    }

    public void Clear(Func<string, bool> which) { lock (values) foreach (string key in values.Keys.Where(which).ToList()) Set(key, null); }
}

sealed class PhonePreferences(JsonStore store) : IPreferences
{
    static string Key(string key, string shared) => shared == null ? key : shared + "::" + key;
    public bool ContainsKey(string key, string sharedName = null) => store.Get(Key(key, sharedName)) != null;
    public void Remove(string key, string sharedName = null) => store.Set(Key(key, sharedName), null);
    public void Clear(string sharedName = null) => store.Clear(k => sharedName == null ? !k.Contains("::") : k.StartsWith(sharedName + "::"));

    public void Set<T>(string key, T value, string sharedName = null) => store.Set(Key(key, sharedName), value switch
    {
        null => null,
        DateTime d => d.ToBinary().ToString(),
        _ => Convert.ToString(value, CultureInfo.InvariantCulture),
    });

    public T Get<T>(string key, T defaultValue, string sharedName = null)
    {
        string text = store.Get(Key(key, sharedName));
        if (text == null) return defaultValue;
        try { return typeof(T) == typeof(DateTime) ? (T)(object)DateTime.FromBinary(long.Parse(text)) : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
        catch (SystemException) { return defaultValue; } // stored as another type
    }
}

/// <summary>
/// Values sit as plain text in a JSON file in this stub, unlike MAUI's SecureStorage, which
/// encrypts them with the platform's key store.
/// </summary>
sealed class PhoneSecureStorage(JsonStore store) : ISecureStorage
{
    public Task<string> GetAsync(string key) => Task.FromResult(store.Get(key));
    public Task SetAsync(string key, string value) { store.Set(key, value ?? throw new ArgumentNullException(nameof(value))); return Task.CompletedTask; }
    public bool Remove(string key) => store.Set(key, null);
    public void RemoveAll() => store.Clear(_ => true);
}

sealed class PhoneFileSystem(string folder) : IFileSystem
{
    public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(folder, "AppData")).FullName;
    public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(folder, "Cache")).FullName;

    // app package files: the app's Resources/Raw, copied beside the program as Raw/
    static string Package(string name) => Path.Combine(AppContext.BaseDirectory, "Raw", name);
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Package(filename)));
    public Task<Stream> OpenAppPackageFileAsync(string filename) => File.Exists(Package(filename))
        ? Task.FromResult<Stream>(File.OpenRead(Package(filename)))
        : Task.FromException<Stream>(new FileNotFoundException("No app package file " + filename, filename));
}
#endregion

#region Device
sealed class PhoneConnectivity : IConnectivity
{
    public bool Online = true;
    /// <summary>
    /// Network state changes here only through Set, and is always one WiFi profile when online,
    /// unlike MAUI, which reports the device's real network.
    /// </summary>
    public NetworkAccess NetworkAccess => Online ? NetworkAccess.Internet : NetworkAccess.None;
    public IEnumerable<ConnectionProfile> ConnectionProfiles => Online ? [ConnectionProfile.WiFi] : [];
    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

    public void Set(bool online)
    {
        if (Online == online) return;
        Online = online;
        ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
    }
}

sealed class PhoneDisplay : IDeviceDisplay
{
    public bool KeepScreenOn { get; set; }
    public DisplayInfo MainDisplayInfo { get; } = new(1080, 2400, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
    /// <summary>
    /// Handlers are discarded, so MainDisplayInfoChanged never fires, and the display info above is
    /// fixed, unlike MAUI, which reports the device's screen and raises the event when it changes.
    /// </summary>
    public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
}

sealed class PhoneInfo : IDeviceInfo
{
    public string Model => "DevSesh stand-in phone"; public string Manufacturer => "DevSesh"; public string Name => "Phone";
    public string VersionString => "14"; public Version Version => new(14, 0); public DeviceType DeviceType => DeviceType.Virtual;
    public DevicePlatform Platform => DevicePlatform.Android; public DeviceIdiom Idiom => DeviceIdiom.Phone;
}

sealed class PhoneAppInfo : IAppInfo
{
    public string PackageName => "com.devsesh.app"; public string Name => "DevSesh"; public string VersionString => "1.0";
    public Version Version => new(1, 0); public string BuildString => "1"; public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged; public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    /// <summary>
    /// Does nothing in this stub, unlike MAUI, which opens the app's settings page.
    /// </summary>
    public void ShowSettingsUI() { }
}

// Named font sizes (FontSize="Small" in XAML), as Android gives them
sealed class PhoneFontSizes : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Body or NamedSize.Subtitle => 16,
        NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Title => 24, _ => 14,
    };
}

sealed class PhoneClipboard : IClipboard
{
    /// <summary>
    /// The text lives only in this object, unlike MAUI's Clipboard, which reads and writes the
    /// system clipboard.
    /// </summary>
    public string Text;
    public bool HasText => !string.IsNullOrEmpty(Text);
    public event EventHandler<EventArgs> ClipboardContentChanged;
    public Task<string> GetTextAsync() => Task.FromResult(Text);
    public Task SetTextAsync(string text) { Text = text; ClipboardContentChanged?.Invoke(this, EventArgs.Empty); return Task.CompletedTask; }
}

// The photo picker hands out the file the user gave with the `photo` command, once
sealed class PhoneMediaPicker : IMediaPicker
{
    public string NextPhoto;
    static Type photo_type;

    public bool IsCaptureSupported => true;
    /// <summary>
    /// No picker or camera is shown: the call takes the path set in NextPhoto, clearing it, and
    /// gives null when none is set, unlike MAUI, which lets the user choose or take a photo.
    /// </summary>
    public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) =>
        Task.FromResult(Interlocked.Exchange(ref NextPhoto, null) is string path ? (FileResult)Activator.CreateInstance(photo_type ??= PhotoType(), path) : null);
    public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => PickPhotoAsync(options);
    public async Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) => await PickPhotoAsync(options) is FileResult f ? [f] : [];
    /// <summary>
    /// Video picking and capture always give null or an empty list in this stub, unlike MAUI, which
    /// shows a picker or camera.
    /// </summary>
    public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
    public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
    public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => Task.FromResult(new List<FileResult>());

    // FileResult.OpenReadAsync throws on plain net10.0 and the PlatformOpenReadAsync behind it is internal: a subclass
    // overriding it with File.OpenRead(FullPath) is emitted, in an assembly allowed to (IgnoresAccessChecksTo, as DispatchProxy does)
    static Type PhotoType()
    {
        var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("DevSesh.Device.Photos"), AssemblyBuilderAccess.Run);
        var module = assembly.DefineDynamicModule("Photos");
        var ignores = module.DefineType("System.Runtime.CompilerServices.IgnoresAccessChecksToAttribute", TypeAttributes.Public, typeof(Attribute));
        var ignores_ctor = ignores.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, [typeof(string)]);
        Emit(ignores_ctor.GetILGenerator(), OpCodes.Ldarg_0, typeof(Attribute).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, Type.EmptyTypes));
        ignores.CreateType();
        assembly.SetCustomAttribute(new CustomAttributeBuilder(ignores_ctor, [typeof(FileBase).Assembly.GetName().Name]));
        var type = module.DefineType("PhotoFile", TypeAttributes.Public | TypeAttributes.Sealed, typeof(FileResult));
        var ctor = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, [typeof(string)]);
        Emit(ctor.GetILGenerator(), OpCodes.Ldarg_0, OpCodes.Ldarg_1, typeof(FileResult).GetConstructor([typeof(string)]));
        var base_open = typeof(FileBase).GetMethod("PlatformOpenReadAsync", BindingFlags.Instance | BindingFlags.NonPublic);
        var open = type.DefineMethod(base_open.Name, MethodAttributes.Assembly | MethodAttributes.Virtual | MethodAttributes.HideBySig, typeof(Task<Stream>), Type.EmptyTypes);
        Emit(open.GetILGenerator(), OpCodes.Ldarg_0, typeof(FileBase).GetProperty(nameof(FileBase.FullPath)).GetMethod,
            typeof(File).GetMethod(nameof(File.OpenRead)), typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(typeof(Stream)));
        type.DefineMethodOverride(open, base_open);
        return type.CreateType();
    }

    // IL of opcodes and calls, then ret
    static void Emit(ILGenerator il, params object[] steps)
    {
        foreach (object step in steps)
            if (step is OpCode op) il.Emit(op);
            else if (step is ConstructorInfo c) il.Emit(OpCodes.Call, c);
            else il.Emit(OpCodes.Call, (MethodInfo)step);
        il.Emit(OpCodes.Ret);
    }
}
#endregion
