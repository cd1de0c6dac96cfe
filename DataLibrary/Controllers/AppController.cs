/*
 * Keeps the app's shared state in memory and moves it to and from the device: the projects, the
 * developer profile, the theme and three colours. Init resets or reloads every property. The
 * theme, the developer and the colour keys come from Preferences, and the project list comes from
 * projects.json in the app data folder. Each project change rewrites the whole file, and
 * SaveActivity appends one line to the activity log; both files are touched only inside one static
 * lock. A colour comes from its saved hex value, else from an app resource, else it is gray.
 */
namespace DataLibrary.Controllers;

#region Using
using DataLibrary.Models;
using System.Text.Json;
#endregion

public class AppController
{
    #region Properties
    public List<ProjectModel> Projects { get; set; } = [];
    /// <summary>
    /// False from the start of Init until the new Projects list is in place.
    /// </summary>
    public bool projects_loaded { get; set; }
    public DeveloperModel Developer { get; set; } = new();
    public string AppTheme { get; set; } = "System";
    public ColorProfileModel ColorProfile { get; set; } = new();
    public string DevSesh_ContactEmail { get; set; }

    // one lock for the device files (syncs run on pool threads)
    private static readonly object file_lock = new();
    private static string ProjectsPath => Path.Combine(FileSystem.AppDataDirectory, "projects.json");
    private static string ActivitiesPath => Path.Combine(FileSystem.AppDataDirectory, "activities.log");
    #endregion

    #region Init
    // (re)loads everything from the device, the same instance is re-Init'ed by each new App
    public void Init()
    {
        projects_loaded = false;
        // Cleared here and filled only by LoadContactEmail, so it stays null after each Init until
        // LoadContactEmail runs again.
        DevSesh_ContactEmail = null;

        AppTheme = Preferences.Get("app_theme", "System");

        string developer_json = Preferences.Get("developer", null);
        // A missing or empty preference, or stored JSON null, gives a fresh DeveloperModel; JSON
        // that does not parse makes JsonSerializer throw out of Init.
        Developer = string.IsNullOrEmpty(developer_json) ? new DeveloperModel() : JsonSerializer.Deserialize<DeveloperModel>(developer_json) ?? new DeveloperModel();

        LoadAppColors();

        lock (file_lock)
        {
            // A missing file and a file holding JSON null both give an empty list; the read is
            // under file_lock, so it never overlaps a write or an append by this class on another
            // thread.
            Projects = File.Exists(ProjectsPath) ? JsonSerializer.Deserialize<List<ProjectModel>>(File.ReadAllText(ProjectsPath)) ?? [] : [];
        }
        projects_loaded = true;
    }
    #endregion

    #region Projects
    public void SaveProject(ProjectModel project)
    {
        Projects.Add(project);
        // The write has already finished when SaveProjects_ToDevice returns, so ignoring its Task
        // loses nothing.
        SaveProjects_ToDevice();
    }

    // written right away, the Task is for callers that await it
    public Task SaveProjects_ToDevice()
    {
        lock (file_lock)
        {
            // File.WriteAllText throws when the folder is missing, so the folder is created first;
            // CreateDirectory does nothing if it already exists.
            Directory.CreateDirectory(FileSystem.AppDataDirectory);
            // The whole list replaces the file each time, and the JsonIgnore display properties
            // are left out.
            File.WriteAllText(ProjectsPath, JsonSerializer.Serialize(Projects));
        }
        return Task.CompletedTask;
    }

    public void DeleteAllProjects()
    {
        Projects.Clear();
        SaveProjects_ToDevice();
    }
    #endregion

    #region Developer
    // saves Developer, with the email of the account it belongs to ("" when signed out)
    public void UpdateDeveloper(string email)
    {
        Preferences.Set("developer", JsonSerializer.Serialize(Developer));
        Preferences.Set("developer_email", email ?? "");
    }

    public void ClearDeveloperData()
    {
        Preferences.Remove("developer");
        Preferences.Remove("developer_email");
        Developer = new DeveloperModel();
    }
    #endregion

    #region Theme and Colors
    public void SaveAppTheme(string theme)
    {
        AppTheme = theme;
        Preferences.Set("app_theme", theme);
    }

    // key: color_projects / color_sessions / color_tasks, color: "#RRGGBB"
    public void SaveAppColor(string key, string color)
    {
        Preferences.Set(key, color);
        // Reloads all three colours so ColorProfile shows the new value at once; color must be a
        // string that Color.FromArgb accepts, such as "#3366CC".
        LoadAppColors();
    }

    public Task LoadAppColors()
    {
        ColorProfile = new ColorProfileModel
        {
            Projects = LoadColor("color_projects", "Theme_Projects_01"),
            Sessions = LoadColor("color_sessions", "Theme_Sessions_01"),
            Tasks = LoadColor("color_tasks", "Theme_Tasks_01")
        };
        return Task.CompletedTask;
    }

    public void ResetAppColors()
    {
        Preferences.Remove("color_projects");
        Preferences.Remove("color_sessions");
        Preferences.Remove("color_tasks");
        LoadAppColors();
    }

    // saved colour, else the app's Theme_*_01 colour
    private static Color LoadColor(string key, string resource_key)
    {
        string saved = Preferences.Get(key, null);
        if (!string.IsNullOrEmpty(saved)) return Color.FromArgb(saved);

        // With no running app, Application.Current is null and the test is false, so gray is used;
        // a resource that is not a Color also falls through to gray.
        if (Application.Current?.Resources.TryGetValue(resource_key, out object value) == true && value is Color color)
            return color;
        return Colors.Gray;
    }
    #endregion

    #region Device
    public void SaveActivity(ACTIVITIES activity, string text)
    {
        lock (file_lock)
        {
            Directory.CreateDirectory(FileSystem.AppDataDirectory);
            // Writes one line per call: local time as yyyy-MM-dd HH:mm:ss, the enum name, then the
            // text. A newline inside text splits the entry over two lines.
            File.AppendAllText(ActivitiesPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {activity} {text}{Environment.NewLine}");
        }
    }

    /// <summary>
    /// Marked async but awaits nothing, so it completes synchronously. Only full Internet access
    /// counts; constrained or local access returns false with the title, body and button text for
    /// an alert.
    /// </summary>
    public async Task<(bool status, string title, string body, string footer)> IsConnectedToInternet()
    {
        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            return (true, "", "", "");

        return (false, "No Internet Connection", "Please check your internet connection and try again.", "OK");
    }

    // shipped with the app: Resources/Raw/contact_email.txt
    public async Task LoadContactEmail()
    {
        using Stream stream = await FileSystem.OpenAppPackageFileAsync("contact_email.txt");
        using StreamReader reader = new(stream);
        // Trim drops surrounding whitespace, such as a newline at the end of the file.
        DevSesh_ContactEmail = (await reader.ReadToEndAsync()).Trim();
    }
    #endregion
}
