using System.Text.Json.Serialization;

/// <summary>
/// The settings' "analytics" section; an empty key turns sending off.
/// </summary>
public class AnalyticsConfig
{
    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }

    [JsonPropertyName("api_key")]
    public string ApiKey { get; set; }

    [JsonPropertyName("host")]
    public string Host { get; set; }
}
