/*
 * Tests how the wizard finds devices: the known-device list and a chosen device's config are
 * downloaded from the shared HTTPS server in VendorFixture, and USB detection is fed fixed PnP ids
 * through an overridable method instead of WMI. Settings points the wizard's addresses at the
 * server for the length of a using block, and the collection keeps these tests from running beside
 * others that change those addresses. The download tests pin the exception each failure raises:
 * wrong hash, invalid config, missing list, plain http and unreachable portal.
 */
using System.Security.Cryptography;
using System.Text;
using UIApplication.Models;
using UIApplication.Models.DownloadUtils;
using UIApplication.Models.UsbUtils;
using UIApplication.Models.Utils;
using Xunit;

namespace UIApplication.Tests;

[Collection("Vendor server")]
public class DeviceSelectionTests(VendorFixture vendor)
{
    /// <summary>
    /// Convert.ToHexString gives upper-case hex; one test lowers it for the list and another passes
    /// it as is, so the hash check ignores case.
    /// </summary>
    private static string Sha512(string text) => Convert.ToHexString(SHA512.HashData(Encoding.UTF8.GetBytes(text)));

    [Fact]
    public async Task ManualSelectionListsKnownDevicesAndLoadsTheChosenConfig()
    {
        string config = TestJson.DeviceConfig(TestJson.App("Viewer") + "," + TestJson.App("Driver", mandatory: true),
            name: "Scanner B", successUrl: "https://vendor.test/welcome");
        string link = vendor.Serve("scanner-b.json", config);
        // Only the second entry carries the served link and the real hash of its config; the first
        // keeps TestJson's defaults and is only listed.
        vendor.Serve("devices.json", "[" + TestJson.DeviceEntry() + "," + TestJson.DeviceEntry("Scanner B", "04b8", "0143", link, Sha512(config).ToLowerInvariant()) + "]");
        using var settings = vendor.Settings();
        var utils = new DeviceSelectionUtils();

        var known = await utils.GetKnownDevices();
        Assert.Equal(new[] { "Scanner A", "Scanner B" }, known.Select(device => device.name));

        var selected = await utils.GetDeviceConfig(known[1].configLink, known[1].hash);
        Assert.Equal("Scanner B", selected.Name);
        Assert.Equal("https://vendor.test/welcome", selected.UrlToOpen);
        // The apps come back as Driver then Viewer, the reverse of the order in the config.
        Assert.Equal(new[] { "Driver", "Viewer" }, selected.AppsData.Select(app => app.Name));
        Assert.Equal(new Version(1, 2, 3), selected.AppsData[1].Version);
        // German gives the text of the description_DE field that TestJson.App writes.
        Assert.Equal("Viewer zum Scannen", selected.AppsData[1].Localization.Get(CurrentLanguage.German));
    }

    [Fact]
    public async Task ConfigDownloadsFailWithTheirOwnErrors()
    {
        string config = TestJson.DeviceConfig(TestJson.App("Viewer"));
        string link = vendor.Serve("good.json", config);
        string invalid = TestJson.DeviceConfig("");
        string invalidLink = vendor.Serve("invalid.json", invalid);
        using var settings = vendor.Settings(configFile: "not-served.json");
        var utils = new DeviceSelectionUtils();

        // The hash belongs to another document, so downloading good.json fails its hash check.
        await Assert.ThrowsAsync<FileHashException>(() => utils.GetDeviceConfig(link, Sha512(invalid)));
        // Here the hash matches, but the config has no apps, so the parse refusal surfaces as
        // DeviceConfigException.
        await Assert.ThrowsAsync<DeviceConfigException>(() => utils.GetDeviceConfig(invalidLink, Sha512(invalid)));
        // Settings named a list file that is not in the folder, so the server answers with 404.
        await Assert.ThrowsAsync<DownloadFileException>(() => utils.GetKnownDevices());
        await Assert.ThrowsAsync<InvalidConfigAddressException>(() => new DownloaderUtil().DownloadConfigString(link.Replace("https://", "http://")));
        // The list file is still missing, yet the error is now NetworkNotAvailableException, so
        // the portal is checked before the list is fetched.
        using (vendor.Settings(portalFile: "no-portal.html"))
        {
            await Assert.ThrowsAsync<NetworkNotAvailableException>(() => utils.GetKnownDevices());
        }
    }

    private sealed class PnpEntity(string deviceId) : IUSBDeviceObject
    {
        /// <summary>
        /// Every property but Name returns the id itself, so the detector finds the PnP device id
        /// whichever property it reads.
        /// </summary>
        public string GetStringPropertyValue(string property) => property == "Name" ? "Device " + deviceId : deviceId;
        public ushort GetUInt16PropertyValue(string property) => 3;
        public bool HasPropertyValue(string property) => true;
    }

    /// <summary>Feeds the detector through the seam it keeps for tests instead of WMI.</summary>
    private sealed class Detector(params string[] deviceIds) : UsbDeviceDetector
    {
        protected override List<IUSBDeviceObject> GetAllConnectedPnpDevices() =>
            deviceIds.Select(id => (IUSBDeviceObject)new PnpEntity(id)).ToList();
    }

    [Fact]
    public void DetectorMatchesConfigIdsInEitherCaseAndListsValidUsbDevices()
    {
        // Three valid USB ids with VID and PID, then a root hub with neither, a three-digit VID
        // and a non-USB ACPI path, which must all be left out.
        var detector = new Detector(@"USB\VID_04B8&PID_01A2\5", @"USB\VID_046D&PID_C52B\1", @"USB\VID_04B8&PID_0143\6&2A3B&0&1",
            @"USB\ROOT_HUB30\4&1", @"USB\VID_04B&PID_0001\2", @"ACPI\PNP0303\0");

        foreach (var (vid, pid) in new[] { ("04B8", "01A2"), ("04b8", "01a2") })
        {
            // Lower-case ids from a config still match the upper-case device id.
            var found = Assert.Single(detector.GetDevices(vid, pid));
            Assert.Equal(@"USB\VID_04B8&PID_01A2\5", found.PnpDeviceID);
        }
        Assert.Empty(detector.GetDevices("04B8", "0142"));

        // A composite device's instance path holds '&' too, after the PID.
        Assert.Equal(new[] { ("04B8", "01A2"), ("046D", "C52B"), ("04B8", "0143") },
            detector.GetAllDevices().Select(device => (device.Vid, device.Pid)));
    }
}
