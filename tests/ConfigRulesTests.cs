/*
 * Checks the rules applied to vendor data: device-list and device-config JSON, USB device ids, and
 * the SHA-256 and SHA-512 hash checks. The JSON comes from TestJson, and every refused document is
 * expected to come back as null rather than as an exception. No server or network is involved.
 */
using UIApplication.Models.ConfigUtils;
using UIApplication.Models.DownloadUtils;
using UIApplication.Models.Utils;
using Xunit;

namespace UIApplication.Tests;

public class ConfigRulesTests
{
    [Fact]
    public void ValidDeviceListAndDeviceConfigAreParsed()
    {
        // The second entry uses lower-case vid and pid to show how the parser keeps them.
        var list = JsonConfigParser.ParseInstallerConfigJson(
            "[" + TestJson.DeviceEntry() + "," + TestJson.DeviceEntry("Scanner B", "04b8", "01a2") + "]");
        Assert.NotNull(list);
        Assert.Equal(new[] { "Scanner A", "Scanner B" }, list!.Select(d => d.name));
        // The pid keeps the case it had in the JSON.
        Assert.Equal("01a2", list[1].pid);

        var config = JsonConfigParser.ParseDeviceConfigJson(TestJson.DeviceConfig(TestJson.App("Tool", mandatory: true)));
        Assert.NotNull(config);
        // The "1.2.3" string from TestJson.App arrives as a Version.
        Assert.Equal(new Version(1, 2, 3), config!.apps.Single().version);
        Assert.True(config.apps[0].mandatory);
    }

    [Theory]
    [InlineData("4B8", "0142", "https://vendor.test/a.json", 128)]   // VID not four hex digits
    [InlineData("04B8", "0142", "http://vendor.test/a.json", 128)]   // plain http link
    [InlineData("04B8", "0142", "https://vendor.test/a.json", 64)]   // hash not 128 hex digits
    public void DeviceListRefusedByAConverterGivesNull(string vid, string pid, string link, int hashLength)
    {
        // Only one field at a time is made invalid against defaults that parse in the test above,
        // so the null can come only from that field.
        string entry = TestJson.DeviceEntry(vid: vid, pid: pid, configLink: link, hash: new string('b', hashLength));
        Assert.Null(JsonConfigParser.ParseInstallerConfigJson("[" + entry + "]"));
    }

    [Fact]
    public void DeviceConfigWithNoAppsOrAnHttpLinkGivesNull()
    {
        // An empty apps array, an app link over http and text that is not JSON at all each give
        // null, so a syntax error is not thrown to the caller either.
        Assert.Null(JsonConfigParser.ParseDeviceConfigJson(TestJson.DeviceConfig("")));
        Assert.Null(JsonConfigParser.ParseDeviceConfigJson(TestJson.DeviceConfig(TestJson.App("Tool", link: "http://vendor.test/tool.msi"))));
        Assert.Null(JsonConfigParser.ParseDeviceConfigJson("{ not json"));
    }

    [Fact]
    public void DeviceIdGivesVidAndPidOrEmptyWhenMalformed()
    {
        Assert.Equal("04B8", DeviceIdUtils.ExtractVIDFromDeviceId(@"USB\VID_04B8&PID_0142\5"));
        Assert.Equal("0142", DeviceIdUtils.ExtractPIDFromDeviceId(@"USB\VID_04B8&PID_0142\5"));
        // Three hex digits after VID_ or non-hex characters after PID_ give an empty string rather
        // than a partial value, and so does a path with neither part, as the HID one.
        Assert.Equal("", DeviceIdUtils.ExtractVIDFromDeviceId(@"USB\VID_04B&PID_0142\5"));
        Assert.Equal("", DeviceIdUtils.ExtractPIDFromDeviceId(@"USB\VID_04B8&PID_XY42\5"));
        Assert.Equal("", DeviceIdUtils.ExtractPIDFromDeviceId(@"HID\ROOT\0001"));
    }

    /// <summary>
    /// The test below writes the three bytes "abc" and expects these digests to match, whichever
    /// letter case they are written in.
    /// </summary>
    private const string Sha256Abc = "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad";
    private const string Sha512Abc = "ddaf35a193617abacc417349ae20413112e6fa4e89a97ea20a9eeee64b55d39a2192992a274fc1a836ba3c23a3feebbd454d4423643ce80e2a9ac94fa54ca49f";

    [Fact]
    public void HashChecksAcceptTheDigestInEitherCaseAndRefuseAnother()
    {
        // GetTempFileName creates the file, and the finally block deletes it even when an assert
        // fails.
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "abc");
        try
        {
            foreach (string expected in new[] { Sha256Abc, Sha256Abc.ToUpperInvariant() })
            {
                Assert.True(SHA256HashCheck.ValidateStringHash("abc", expected));
                // Each pass opens its own stream, so no check depends on where an earlier one left
                // the position.
                using var stream = File.OpenRead(file);
                Assert.True(SHA256HashCheck.ValidateFileChecksum(stream, expected));
            }
            foreach (string expected in new[] { Sha512Abc, Sha512Abc.ToUpperInvariant() })
            {
                Assert.True(SHA512HashCheck.ValidateStringHash("abc", expected));
                using var stream = File.OpenRead(file);
                Assert.True(SHA512HashCheck.ValidateFileChecksum(stream, expected));
            }
            Assert.False(SHA256HashCheck.ValidateStringHash("abd", Sha256Abc));
            Assert.False(SHA512HashCheck.ValidateStringHash("abd", Sha512Abc));
            // A SHA-512 digest handed to the SHA-256 checker is refused, so a digest of the wrong
            // length does not match.
            using (var stream = File.OpenRead(file))
                Assert.False(SHA256HashCheck.ValidateFileChecksum(stream, Sha512Abc));
            // Turning every 'd' into 'e' keeps the length but changes the digest, which must be
            // refused.
            using (var stream = File.OpenRead(file))
                Assert.False(SHA512HashCheck.ValidateFileChecksum(stream, Sha512Abc.Replace('d', 'e')));
        }
        finally
        {
            File.Delete(file);
        }
    }
}
