using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// A workspace as the desktop service stores it; settings and windows stay raw JSON for the loaders.
/// </summary>
public class Workspace
{
    [JsonPropertyName("id")]
    public string Id { get; set; }
    [JsonPropertyName("name")]
    public string Name { get; set; }
    [JsonPropertyName("settings")]
    public JsonElement? Settings { get; set; }
    [JsonPropertyName("windows")]
    public JsonElement? Windows { get; set; }
    [JsonPropertyName("apps")]
    public Dictionary<string, App> Apps { get; set; }
}
