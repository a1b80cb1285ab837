/*
 * Maps action, percentage, current and total JSON keys to string properties; no value is parsed
 * into a number here.
 */
using System.Text.Json.Serialization;

public class PortfolioEvent
{
    [JsonPropertyName("action")]
    public string Action { get; set; }
    [JsonPropertyName("percentage")]
    public string Percentage { get; set; }
    [JsonPropertyName("current")]
    public string Current { get; set; }
    [JsonPropertyName("total")]
    public string Total { get; set; }
}
