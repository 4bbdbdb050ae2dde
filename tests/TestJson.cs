/*
 * Builds the vendor JSON as raw interpolated strings, where double braces mark the values, so the
 * JSON's own braces need no escaping. The defaults pass every check in ConfigRulesTests, and each
 * parameter lets a test make one field invalid or point it at a served file.
 */
namespace UIApplication.Tests;

/// <summary>
/// Builds the vendor's JSON documents: the known-device list and one device's config.
/// </summary>
internal static class TestJson
{
    /// <summary>
    /// A well-formed 128-digit hash for entries whose content is never checked against it.
    /// </summary>
    public static readonly string AnyHash = new string('a', 128);

    public static string DeviceEntry(string name = "Scanner A", string vid = "04B8", string pid = "0142",
        string configLink = "https://vendor.test/a.json", string? hash = null) =>
        $$"""{"configVersion":"1","name":"{{name}}","vid":"{{vid}}","pid":"{{pid}}","configLink":"{{configLink}}","hash":"{{hash ?? AnyHash}}"}""";

    public static string App(string name, bool mandatory = false, string link = "https://vendor.test/tool.msi", string? hash = null) =>
        $$"""{"name":"{{name}}","description":"{{name}} for scanning","description_DE":"{{name}} zum Scannen","version":"1.2.3","upgradeable":true,"rebootRequired":false,"silentInstallationPossible":true,"mandatory":{{(mandatory ? "true" : "false")}},"licenseType":"Free","link":"{{link}}","hash":"{{hash ?? AnyHash}}"}""";

    /// <summary>
    /// apps is pasted inside the brackets as given, so an empty string yields an empty array and
    /// several App results must be joined with commas.
    /// </summary>
    public static string DeviceConfig(string apps, string name = "Scanner A", string successUrl = "https://vendor.test/done") =>
        $$"""{"configVersion":"1","successUrl":"{{successUrl}}","name":"{{name}}","vid":"04B8","pid":"0142","apps":[{{apps}}]}""";
}
