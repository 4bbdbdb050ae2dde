// Stand-in for the vendor's HTTPS download server (device list, device configs, installers),
// which can't be had here. It serves the files of one folder over HTTPS on 127.0.0.1 at a free
// port, under a certificate issued by a CA it makes at start and trusts for the current user
// until it stops, so the wizard's strict certificate check passes against it.
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;

namespace Stubs;

public sealed class VendorServer : IDisposable
{
    private readonly WebApplication _app;
    private readonly X509Certificate2 _ca;

    /// <summary>Base URL ending in '/'; a file "a/b.json" of the folder is at BaseUrl + "a/b.json".</summary>
    public string BaseUrl { get; }

    private VendorServer(WebApplication app, X509Certificate2 ca, string baseUrl)
    {
        _app = app;
        _ca = ca;
        BaseUrl = baseUrl;
    }

    public static VendorServer Start(string folder)
    {
        var (ca, serverCertificate) = MakeCertificates();
        using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
        {
            store.Open(OpenFlags.ReadWrite);
            store.Add(ca);
        }

        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(kestrel =>
            kestrel.Listen(IPAddress.Loopback, 0, listen => listen.UseHttps(serverCertificate)));
        var app = builder.Build();
        // A request path maps to a file under the folder; anything else falls through to 404.
        app.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = new PhysicalFileProvider(Path.GetFullPath(folder)),
            ServeUnknownFileTypes = true
        });
        app.StartAsync().GetAwaiter().GetResult();

        // The server's addresses carry the port it was given.
        string address = app.Urls.First();
        return new VendorServer(app, ca, address.TrimEnd('/') + "/");
    }

    private static (X509Certificate2 ca, X509Certificate2 server) MakeCertificates()
    {
        var now = DateTimeOffset.UtcNow;
        using RSA caKey = RSA.Create(2048);
        var caRequest = new CertificateRequest("CN=Vendor Server Test CA", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        using X509Certificate2 caWithKey = caRequest.CreateSelfSigned(now.AddMinutes(-5), now.AddDays(1));

        using RSA serverKey = RSA.Create(2048);
        var serverRequest = new CertificateRequest("CN=localhost", serverKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("localhost");
        names.AddIpAddress(IPAddress.Loopback);
        serverRequest.CertificateExtensions.Add(names.Build());
        serverRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
        serverRequest.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
            new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        using X509Certificate2 signed = serverRequest.Create(caWithKey, now.AddMinutes(-5), now.AddDays(1), RandomNumberGenerator.GetBytes(8));
        using X509Certificate2 serverWithKey = signed.CopyWithPrivateKey(serverKey);

        // Reloaded from PKCS#12 so that the key is usable by the TLS stack on every platform.
        return (X509CertificateLoader.LoadCertificate(caWithKey.RawData),
                X509CertificateLoader.LoadPkcs12(serverWithKey.Export(X509ContentType.Pkcs12), null));
    }

    public void Dispose()
    {
        _app.StopAsync().GetAwaiter().GetResult();
        ((IDisposable)_app).Dispose();
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Remove(_ca);
    }

    /// <summary>dotnet run --project stubs/VendorServer -- &lt;folder&gt;: prints the base URL and serves until Ctrl+C or a kill.</summary>
    public static void Main(string[] args)
    {
        if (args.Length != 1 || !Directory.Exists(args[0]))
        {
            Console.Error.WriteLine("usage: VendorServer <folder>");
            Environment.Exit(2);
        }
        using var server = Start(args[0]);
        Console.WriteLine(server.BaseUrl);
        using var stop = new ManualResetEventSlim();
        // Ctrl+C or a plain kill ends the wait, so Dispose takes the CA out of the store again.
        using var onInterrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, signal => { signal.Cancel = true; stop.Set(); });
        using var onTerminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, signal => { signal.Cancel = true; stop.Set(); });
        stop.Wait();
    }
}
