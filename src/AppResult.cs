/*
 * One shape for every websocket notification payload, mapped from snake_case JSON keys. A message
 * fills only the keys it sends, and every other property keeps its default: null for strings,
 * arrays and PortfolioEvent, false or 0 for the value types.
 */
using System.Text.Json.Serialization;

/// <summary>
/// The payload of a websocket notification: a window action, a portfolio event or an install progress.
/// </summary>
public class AppResult
{
    [JsonPropertyName("title")]
    public string Title { get; set; }
    [JsonPropertyName("action")]
    public string Action { get; set; }
    [JsonPropertyName("id")]
    public string Id { get; set; }
    /// <summary>
    /// Reads false both when the message sends false and when it leaves the key out.
    /// </summary>
    [JsonPropertyName("active")]
    public bool Active { get; set; }
    [JsonPropertyName("position")]
    public string Position { get; set; }
    [JsonPropertyName("coordinates")]
    public float[] Coordinates { get; set; }
    [JsonPropertyName("size")]
    public float[] Size { get; set; }
    [JsonPropertyName("content_resolution")]
    public int[] ContentResolution { get; set; }
    [JsonPropertyName("type")]
    public string Type { get; set; }
    [JsonPropertyName("url")]
    public string Url { get; set; }
    [JsonPropertyName("property_id")]
    public string PropertyId { get; set; }
    [JsonPropertyName("portfolio_event")]
    public PortfolioEvent PortfolioEvent { get; set; }
    [JsonPropertyName("app_name")]
    public string AppName { get; set; }
    [JsonPropertyName("container_version")]
    public string ContainerVersion { get; set; }
    /// <summary>
    /// An absent percentage reads as 0, the same as a real 0% progress report.
    /// </summary>
    [JsonPropertyName("percentage")]
    public float Percentage { get; set; }
    [JsonPropertyName("status")]
    public string Status { get; set; }
}
