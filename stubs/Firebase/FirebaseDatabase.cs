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

    string Folder(int depth) => Path.Combine(new[] { client.database_folder }.Concat(path.Take(depth)).ToArray());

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
            // An ancestor's stored value may hold this node too: take it out there
            for (int depth = 0; depth < path.Count; depth++)
            {
                string file = Path.Combine(Folder(depth), ValueFile);
                if (!File.Exists(file)) continue;
                JsonNode node = JsonNode.Parse(File.ReadAllText(file));
                JsonNode parent = node;
                for (int i = depth; i < path.Count - 1 && parent is JsonObject; i++) parent = parent[path[i]];
                if (parent is JsonObject obj && obj.Remove(path[^1])) File.WriteAllText(file, node.ToJsonString());
            }

            string folder = Folder(path.Count);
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

    // The node may sit inside the value of an ancestor: read from the deepest one holding a value
    JsonNode ReadNode()
    {
        lock (database_lock)
        {
            int depth = path.Count;
            while (depth > 0 && !File.Exists(Path.Combine(Folder(depth), ValueFile))) depth--;
            if (!File.Exists(Path.Combine(Folder(depth), ValueFile))) depth = path.Count;
            JsonNode node = Read(Folder(depth));
            for (int i = depth; i < path.Count; i++) node = (node as JsonObject)?[path[i]];
            return node;
        }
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
            Overlay((JsonObject)node, Path.GetFileName(child_folder), child);
        }
        return node;
    }

    // Objects merge key by key; anything else replaces
    static void Overlay(JsonObject target, string key, JsonNode value)
    {
        if (target[key] is JsonObject old && value is JsonObject added)
            foreach (var (k, v) in added.ToList()) { added.Remove(k); Overlay(old, k, v); }
        else target[key] = value;
    }
    #endregion
}
