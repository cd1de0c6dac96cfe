// Stand-in for the phone (host platform): the program's start; one typed command a line from stdin.
namespace DevSesh.Device;

static class Program
{
    static void Main()
    {
        string folder = Environment.GetEnvironmentVariable("DEVSESH_DEVICE_DIR");
        if (string.IsNullOrEmpty(folder)) folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DevSesh", "device");
        using var host = DeviceHost.Start(folder);
        Console.WriteLine(host.Screen());
        for (string line; (line = Console.ReadLine()?.Trim()) != null;)
        {
            if (line == "") continue;
            if (line == "quit") break;
            if (Console.IsInputRedirected) Console.WriteLine("> " + line);
            Console.WriteLine(host.Run(line));
        }
    }
}
