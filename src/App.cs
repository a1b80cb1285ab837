using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// An installed app of a workspace; Settings holds its saved windows.
/// </summary>
public class App
{
    [JsonPropertyName("name")]
    public string Name { get; set; }
    [JsonPropertyName("url")]
    public string Url { get; set; }
    [JsonPropertyName("settings")]
    public JsonElement? Settings { get; set; }
}
