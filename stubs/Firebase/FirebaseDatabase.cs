// Stand-in for the Firebase.Database part of the Firebase package, which NuGet does not serve here: a small JSON database in a local folder; nothing calls the network.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Firebase.Database;

public class FirebaseClient
{
    internal readonly string database_folder;

    // The base url only names the database: data goes to DEVSESH_FIREBASE_DIR/database
    public FirebaseClient(string baseUrl)
    {
        string root = Environment.GetEnvironmentVariable("DEVSESH_FIREBASE_DIR");
        if (string.IsNullOrWhiteSpace(root))
            root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DevSesh", "firebase");
        database_folder = Path.Combine(root, "database");
    }

    public ChildQuery Child(string resourceName) => new ChildQuery(this, new List<string>()).Child(resourceName);
}

// One node: each path part is a folder, the node's own value is value.json in it
public class ChildQuery
{
    const string ValueFile = "value.json";
    static readonly object database_lock = new object();

    readonly FirebaseClient client;
    readonly List<string> path;

    internal ChildQuery(FirebaseClient client, List<string> path)
    {
        this.client = client;
        this.path = path;
    }

    public ChildQuery Child(string resourceName)
    {
        var parts = resourceName.Split('/', StringSplitOptions.RemoveEmptyEntries);
        // Firebase keys may not hold these, which also keeps the path inside the folder
        if (parts.Length == 0 || parts.Any(p => p.IndexOfAny(".#$[]\\".ToCharArray()) >= 0))
            throw new ArgumentException("Invalid child name: " + resourceName);
        return new ChildQuery(client, path.Concat(parts).ToList());
    }

    string Folder() => Path.Combine(new[] { client.database_folder }.Concat(path).ToArray());

    #region Write
    public async Task PutAsync<T>(T obj) => Write(JsonSerializer.SerializeToNode(obj));

    public async Task PutAsync(string json) => Write(JsonNode.Parse(json));

    // Removes the node and everything under it
    public async Task DeleteAsync() => Write(null);

    // The value replaces the node and its children; null removes it
    void Write(JsonNode value)
    {
        lock (database_lock)
        {
            string folder = Folder();
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            if (value == null) return;
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, ValueFile), value.ToJsonString());
        }
    }
    #endregion

    #region Read
    // default(T) when nothing is stored
    public async Task<T> OnceSingleAsync<T>()
    {
        JsonNode node = ReadNode();
        return node == null ? default : node.Deserialize<T>();
    }

    // "null" when nothing is stored
    public async Task<string> OnceAsJsonAsync() => ReadNode()?.ToJsonString() ?? "null";

    JsonNode ReadNode()
    {
        lock (database_lock) return Read(Folder());
    }

    // The node's value with its child folders laid over it
    static JsonNode Read(string folder)
    {
        if (!Directory.Exists(folder)) return null;
        string file = Path.Combine(folder, ValueFile);
        JsonNode node = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) : null;
        foreach (string child_folder in Directory.GetDirectories(folder).OrderBy(f => f, StringComparer.Ordinal))
        {
            JsonNode child = Read(child_folder);
            if (child == null) continue;
            if (node is not JsonObject) node = new JsonObject();
            node[Path.GetFileName(child_folder)] = child;
        }
        return node;
    }
    #endregion
}
