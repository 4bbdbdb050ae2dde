/*
 * Checks that the built assembly carries the compiled main window, each page it navigates to, and
 * each image and document those pages load, by reading the keys of the assembly's g.resources
 * stream. The EULA and legal-notice file names are read from the localization resources, so the
 * test follows whatever names the default localization gives.
 */
using System.Collections;
using System.Resources;
using Xunit;

namespace UIApplication.Tests;

public class ScreenResourcesTests
{
    /// <summary>
    /// Reads one embedded .resources stream into a name-to-value map; a missing stream fails the
    /// test with its name rather than with a null reference.
    /// </summary>
    private static Dictionary<string, object?> Read(string manifestName)
    {
        var assembly = typeof(UIApplication.Models.Utils.ErrorCode).Assembly;
        using Stream stream = assembly.GetManifestResourceStream(manifestName)
            ?? throw new Xunit.Sdk.XunitException($"{manifestName} is not in {assembly.GetName().Name}");
        using var reader = new ResourceReader(stream);
        return reader.Cast<DictionaryEntry>().ToDictionary(e => (string)e.Key, e => e.Value);
    }

    [Fact]
    public void AssemblyHoldsTheWindowThePagesItNavigatesToAndEveryResourceTheyLoad()
    {
        var localization = Read("UIApplication.assets.localization.localization.resources");
        var pack = Read("UIApplication.g.resources").Keys.ToHashSet();

        // The Frame lives in views/mainwindow, so bare page names resolve beside it.
        var expected = new List<string> { "views/mainwindow.baml" };
        expected.AddRange(new[] { "EULAPage", "LegalNoticePage", "ConnectDevicePage", "LoadingDevicePage", "StartPage", "InstallationCancelledPage" }
            .Select(page => $"views/{page.ToLowerInvariant()}.baml"));
        expected.AddRange(new[] { "ProgressFirst", "ProgressSecond", "ProgressThird", "ProgressDone", "ProgressFailed", "ProgressCancelled", "spinner", "ProgressCheckmark", "CheckmarkHover" }
            .Select(image => $"assets/img/{image.ToLowerInvariant()}.png"));
        expected.Add("assets/images/brarozo_logo.png");
        // Names read from localization are lowered like every other expected name, to match the
        // lower-case keys the pack is compared against.
        expected.Add($"assets/eula/{((string)localization["EULAPage_FileName"]!).ToLowerInvariant()}.rtf");
        expected.Add($"assets/legalnotice/{((string)localization["LegalNoticePage_FileName"]!).ToLowerInvariant()}.rtf");

        Assert.All(expected, name => Assert.Contains(name, pack));
    }
}
