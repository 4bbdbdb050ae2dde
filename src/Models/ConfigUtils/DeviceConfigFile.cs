/*
 * Describes the JSON of two configs and checks fields while reading them: the installer config is
 * an array of short device entries that point by https link and hash to a device config, and a
 * device config lists the apps for one device. JsonConfigParser turns either text into these
 * objects, logging and returning null when parsing or a field check fails. The property converters
 * validate on read and throw to stop the whole deserialization; on write they pass values through.
 */
using NLog;
using System;
using System.Text.Json.Serialization;
using System.Text.Json;
using System.Text.RegularExpressions;
using UIApplication.Models.DownloadUtils;
using UIApplication.Models.Utils;

namespace UIApplication.Models.ConfigUtils;

/// <summary>
/// Every property is required, so an entry lacking any key fails deserialization; keys are matched
/// to the property names exactly, case included.
/// </summary>
public class DeviceInfoShort
{
		public required string configVersion { get; set; }
    public required string name { get; set; }

    [JsonConverter(typeof(JsonDeviceIDConverter))]
    public required string vid { get; set; }

    [JsonConverter(typeof(JsonDeviceIDConverter))]
    public required string pid { get; set; }

    /// <summary>
    /// configLink must be an absolute https URL and hash must be 128 hex digits, or the whole list
    /// fails.
    /// </summary>
    [JsonConverter(typeof(JsonHttpsUrlConverter))]
    public required string configLink { get; set; }

    [JsonConverter(typeof(JsonHashConverter))]
    public required string hash { get; set; }
}


//parsed when found in installerconfig
public class DeviceInfo
{
    public required string configVersion { get; set; }

    [JsonConverter(typeof(JsonHttpsUrlConverter))]
    public required string successUrl { get; set; }

    public required string name { get; set; }

    [JsonConverter(typeof(JsonDeviceIDConverter))]
    public required string vid { get; set; }

    [JsonConverter(typeof(JsonDeviceIDConverter))]
    public required string pid { get; set; }

    /// <summary>
    /// An absent, non-array or empty apps value makes the device config fail.
    /// </summary>
    [JsonConverter(typeof(NonEmptyListConverter<ApplicationInfo>))]
    public required List<ApplicationInfo> apps { get; set; }
}

public class ApplicationInfo
{
    public required string name { get; set; }

    public required string description { get; set; }

    /// <summary>
    /// Language descriptions are optional and stay null when their key is absent.
    /// </summary>
    public string? description_CS { get; set; }
    public string? description_DE { get; set; }
    public string? description_ES { get; set; }
    public string? description_FR { get; set; }
    public string? description_HU { get; set; }
    public string? description_IT { get; set; }
    public string? description_NL { get; set; }
    public string? description_PTBR { get; set; }

    public required Version version { get; set; }
    public required bool upgradeable { get; set; }
    public required bool rebootRequired { get; set; }
    public required bool silentInstallationPossible { get; set; }
    public required bool mandatory { get; set; }
    public required string licenseType { get; set; }

    [JsonConverter(typeof(JsonHttpsUrlConverter))]
    public required string link { get; set; }

    [JsonConverter(typeof(JsonHashConverter))]
    public required string hash { get; set; }
}

//helper class for parsing config file
internal class JsonConfigParser
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// JsonException and BRAROZOJsonException are logged and become null, so callers test for null;
    /// other exception types still propagate, and the JSON literal null also yields null.
    /// </summary>
    public static List<DeviceInfoShort>? ParseInstallerConfigJson(string jsonString)
    {
        try
        {
            return JsonSerializer.Deserialize<List<DeviceInfoShort>>(jsonString);
        }
        catch (JsonException e)
        {
            Logger.Error($"Deserialization of installer config file failed {e}");
            return null;
        }
        catch (BRAROZOJsonException e)
        {
            Logger.Error($"Deserialization of installer config file failed with code: {e.Code}");
            return null;
        }
    }

    /// <summary>
    /// Same contract as ParseInstallerConfigJson, for a single device object.
    /// </summary>
    public static DeviceInfo? ParseDeviceConfigJson(string jsonString)
    {
        try
        {
            return JsonSerializer.Deserialize<DeviceInfo>(jsonString);
        }
        catch (JsonException e)
        {
            Logger.Error($"Deserialization of device config file failed: {e}");
            return null;
        }
        catch (BRAROZOJsonException e)
        {
            Logger.Error($"Deserialization of device config file failed with code: {e.Code}");
            return null;
        }
    }
}

//Json Converters

public class JsonDeviceIDConverter : JsonConverter<string>
{
    /// <summary>
    /// Only a string that DeviceIdUtils accepts is kept; otherwise the throw aborts the whole
    /// deserialization, not just this property.
    /// </summary>
    public override string? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var str = reader.GetString();
        if(!DeviceIdUtils.IsValidIdString(str))
            throw new JsonDeviceIdException();
        return str;
    }

    public override void Write(Utf8JsonWriter writer, string? value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value);
    }
}

public class JsonHttpsUrlConverter : JsonConverter<string>
{
    public override string? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var str = reader.GetString();
        if (!IsValidHttpsUrl(str))
        {
            throw new JsonHttpUrlException();
        }
        return str;
    }
    public override void Write(Utf8JsonWriter writer, string? value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value);
    }

    private static bool IsValidHttpsUrl(string? url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return false;
        }

        if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            return uri.Scheme == Uri.UriSchemeHttps;
        }

        return false;
    }
}

public class JsonHashConverter : JsonConverter<string>
{
    public override string? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var str = reader.GetString();
        if(!IsValidHash(str))
            throw new JsonHashStringException();
        return str;
    }

    public override void Write(Utf8JsonWriter writer, string? value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value);
    }

    /// <summary>
    /// Both letter cases pass, so accepted values are not normalized; 127 digits or a 0x prefix
    /// fail. A Regex is built per call, and a match running over one second throws
    /// RegexMatchTimeoutException.
    /// </summary>
    private static bool IsValidHash(string? input)
    {
        // Define the regular expression pattern to match exactly 128 hex characters
        var validHashPattern = SHA512HashCheck.RegexHashPattern();

        // Create a Regex object with the defined pattern
        Regex regex = new Regex(validHashPattern, RegexOptions.None, TimeSpan.FromSeconds(1));

        // Check if the input matches the pattern
        return regex.IsMatch(input);
    }

}

public class NonEmptyListConverter<T> : JsonConverter<List<T>>
{
    public override List<T> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Any value other than an array, such as an object or a string, fails at once.
        if (reader.TokenType != JsonTokenType.StartArray)
        {
            throw new JsonArrayException();
        }

        var list = new List<T>();

        // Deserialize leaves the reader on an element's last token, so each Read lands on the next
        // element or on EndArray.
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndArray)
            {
                break;
            }

            var item = JsonSerializer.Deserialize<T>(ref reader, options)!;
            list.Add(item);
        }

        // For example [] hits EndArray on the first Read, leaves zero items and throws here.
        if (list.Count == 0)
        {
            throw new JsonArrayEmptyException();
        }

        return list;
    }

    /// <summary>
    /// Writing does no check, so an empty list is written as [].
    /// </summary>
    public override void Write(Utf8JsonWriter writer, List<T> value, JsonSerializerOptions options)
    {
        JsonSerializer.Serialize(writer, value, options);
    }
}
