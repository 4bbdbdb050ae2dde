/*
 * Drives an AppData through the chain of IExecutionState steps that Installer.PrepareExecution
 * builds and records its InstallationState through PropertyChanged. Tests run the whole chain,
 * only the first two steps, or abort one step, then check the states seen, where the installer
 * file landed and that states only move forward. Installer's own State follows the same
 * forward-only rule, and a cancel during StartInstallation must roll every app back to Cancelled.
 * Installed products are listed through an overridden query method instead of WMI.
 */
using System.ComponentModel;
using System.Security.Cryptography;
using UIApplication.Models.Installer;
using UIApplication.Models.PackagesUtils;
using UIApplication.Models.Utils;
using Xunit;

namespace UIApplication.Tests;

[Collection("Vendor server")]
public class InstallChainTests(VendorFixture vendor)
{
    /// <summary>
    /// Builds an AppData from TestJson's default app with the given link and hash, and deletes any
    /// folder an earlier run left at its DirPath so each test starts without files; CommandTests
    /// uses it too.
    /// </summary>
    internal static AppData NewApp(string name, string link = "https://vendor.test/tool.msi", string hash = "")
    {
        var config = Models.ConfigUtils.JsonConfigParser.ParseDeviceConfigJson(TestJson.DeviceConfig(TestJson.App(name)))!;
        var info = config.apps[0];
        var app = new AppData(info.name, info.description, new DescriptionLocalization(info), info.version, info.upgradeable,
            info.mandatory, info.licenseType, hash, link, info.silentInstallationPossible, info.rebootRequired);
        if (Directory.Exists(app.DirPath)) Directory.Delete(app.DirPath, true);
        return app;
    }

    private static List<InstallationState> Watch(AppData app)
    {
        var seen = new List<InstallationState>();
        // Records the state at each notification; since a repeated assignment raises none, the
        // list holds only real changes.
        app.PropertyChanged += (_, e) => seen.Add(app.InstallationState);
        return seen;
    }

    [Fact]
    public void DownloadChainFetchesTheInstallerAndAWrongHashFailsBeforeAnyInstall()
    {
        string link = vendor.Serve("chain-tool.msi", "installer bytes");
        // The chain downloads this file, then the hash check ends it in Failed.
        var app = NewApp("Chain Tool", link, hash: new string('0', 128));
        var seen = Watch(app);

        foreach (var state in new Installer().PrepareExecution(app))
            state.Run();

        // FilePath becomes the link's file name inside the app's folder.
        Assert.Equal(Path.Combine(app.DirPath, "chain-tool.msi"), app.FilePath);
        Assert.Equal("installer bytes", File.ReadAllText(app.FilePath));
        // Failed follows InProgress directly, so the chain stops before any install step changes
        // the state.
        Assert.Equal(new[] { InstallationState.Pending, InstallationState.Downloading, InstallationState.InProgress, InstallationState.Failed }, seen);
        Directory.Delete(app.DirPath, true);
    }

    [Fact]
    public void AbortingTheDownloadLeavesTheAppCancellingInsteadOfFailing()
    {
        var app = NewApp("Aborted Tool", vendor.Serve("aborted-tool.msi", "installer bytes"));
        // The handler aborts step 1 from inside the Downloading notification, so the abort lands
        // while that step runs, on the same thread.
        var chain = new Installer().PrepareExecution(app);
        // As the cancel page does while the installer downloads.
        app.PropertyChanged += (_, _) =>
        {
            if (app.InstallationState == InstallationState.Downloading) chain[1].Abort();
        };

        chain[0].Run();
        chain[1].Run();

        // The app ends in Cancelling, not Failed, although its download was cut off.
        Assert.Equal(InstallationState.Cancelling, app.InstallationState);
    }

    [Fact]
    public void ValidInstallerAlreadyInPlaceIsNotDownloadedAgain()
    {
        byte[] content = "kept installer"u8.ToArray();
        // The server has no file at this link, so the test passes only if the existing file, whose
        // SHA-512 matches, is kept instead of fetched.
        var app = NewApp("Kept Tool", vendor.Server.BaseUrl + "not-served.msi", Convert.ToHexString(SHA512.HashData(content)));
        Directory.CreateDirectory(app.DirPath);
        File.WriteAllBytes(Path.Combine(app.DirPath, "not-served.msi"), content);

        var chain = new Installer().PrepareExecution(app);
        chain[0].Run();
        chain[1].Run();

        // After the first two steps the app is still Downloading and the original bytes are in
        // place.
        Assert.Equal(InstallationState.Downloading, app.InstallationState);
        Assert.Equal(content, File.ReadAllBytes(app.FilePath));
        Directory.Delete(app.DirPath, true);
    }

    [Fact]
    public void StatesOnlyMoveForwardAndAbortLeavesTheAppCancelling()
    {
        var app = NewApp("State Tool");
        var seen = Watch(app);
        app.InstallationState = InstallationState.Downloading;
        app.InstallationState = InstallationState.Downloading;
        // Moving back to Pending throws AppStateException and raises no notification.
        Assert.Throws<AppStateException>(() => app.InstallationState = InstallationState.Pending);
        Assert.Equal(new[] { InstallationState.Downloading }, seen);

        // Aborting the third step, with nothing run, still moves the app to Cancelling.
        new Installer().PrepareExecution(app)[2].Abort();
        Assert.Equal(InstallationState.Cancelling, app.InstallationState);

        var installer = new Installer();
        int changes = 0;
        installer.PropertyChanged += (_, _) => changes++;
        // Installer.State keeps the same rule: a repeat raises nothing and a step back throws
        // InstallerStateException.
        installer.State = InstallerState.Completed;
        installer.State = InstallerState.Completed;
        Assert.Throws<InstallerStateException>(() => installer.State = InstallerState.Started);
        Assert.Equal(1, changes);
    }

    private sealed class Product(string? version) : IInstalledPackageObject
    {
        /// <summary>
        /// Any property but Version returns the name and version joined, so only Version carries
        /// the value under test.
        /// </summary>
        public string? GetStringPropertyValue(string property) => property == "Version" ? version : property + " " + version;
    }

    /// <summary>Feeds the WMI listing through the seam it keeps instead of a query.</summary>
    private sealed class Products(params string?[] versions) : InstalledPackagesWMI
    {
        protected override List<IInstalledPackageObject> GetInstalledPackages(string query) =>
            versions.Select(version => (IInstalledPackageObject)new Product(version)).ToList();
    }

    [Fact]
    public void InstalledProductsWithoutANumericVersionAreListedWithAnUnknownVersion()
    {
        // null, a lone "7" and "beta" each give a null Version, yet all four products are still
        // listed.
        var packages = new Products("2.4.1", null, "7", "beta").GetAllInstalledPackages();
        Assert.Equal(new[] { new Version(2, 4, 1), null, null, null }, packages.Select(package => package.Version));
    }

    [Fact]
    public void CancellingTheRunRollsBackAndEndsCancelled()
    {
        var apps = new List<AppData> { NewApp("First Tool"), NewApp("Second Tool") };
        var installer = new Installer();
        var seen = new List<InstallerState>();
        installer.PropertyChanged += (_, _) =>
        {
            seen.Add(installer.State);
            // The user cancels as soon as the run has started.
            if (installer.State == InstallerState.Started) installer.CancelInstallation();
        };

        installer.StartInstallation(apps);

        // Calling CancelInstallation from the Started notification leads through Cancellation and
        // Rollback to Cancelled before StartInstallation returns.
        Assert.Equal(new[] { InstallerState.Started, InstallerState.Cancellation, InstallerState.Rollback, InstallerState.Cancelled }, seen);
        // Both apps end Cancelled, not only the one the run had reached.
        Assert.All(apps, app => Assert.Equal(InstallationState.Cancelled, app.InstallationState));
    }
}
