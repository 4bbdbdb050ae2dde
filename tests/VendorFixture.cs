using Stubs;
using Xunit;

namespace UIApplication.Tests;

/// <summary>
/// One VendorServer on a temporary folder for every test that downloads; the files a test needs
/// are written into the folder and served at once.
/// </summary>
public sealed class VendorFixture : IDisposable
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("vendor-").FullName;
    public VendorServer Server { get; }

    public VendorFixture()
    {
        Server = VendorServer.Start(Folder);
        Serve("portal.html", "<html>portal</html>");
    }

    /// <summary>Writes the file and gives its URL on the server.</summary>
    public string Serve(string name, string content)
    {
        File.WriteAllText(Path.Combine(Folder, name), content);
        return Server.BaseUrl + name;
    }

    /// <summary>
    /// Points the wizard's fixed addresses at this machine and the stub: the ping at loopback,
    /// the portal and the device list at the given paths. Disposing puts the old values back.
    /// </summary>
    public IDisposable Settings(string configFile = "devices.json", string portalFile = "portal.html")
    {
        var values = new Dictionary<string, string>
        {
            ["BRAROZO_PING_HOST"] = "127.0.0.1",
            ["BRAROZO_PORTAL_URL"] = Server.BaseUrl + portalFile,
            ["BRAROZO_CONFIG_URL"] = Server.BaseUrl + configFile,
        };
        var old = values.Keys.ToDictionary(key => key, Environment.GetEnvironmentVariable);
        foreach (var (key, value) in values) Environment.SetEnvironmentVariable(key, value);
        return new Restore(old);
    }

    private sealed class Restore(Dictionary<string, string?> old) : IDisposable
    {
        public void Dispose()
        {
            foreach (var (key, value) in old) Environment.SetEnvironmentVariable(key, value);
        }
    }

    public void Dispose()
    {
        Server.Dispose();
        Directory.Delete(Folder, true);
    }
}

/// <summary>Tests that use the server or the settings run one at a time in this collection.</summary>
[CollectionDefinition("Vendor server")]
public class VendorCollection : ICollectionFixture<VendorFixture> { }
