/*
 * Maps the JSON keys subscription and result to a number and an AppResult.
 */
using System.Text.Json.Serialization;

public class JsonRpcWebsocketParams
{
    [JsonPropertyName("subscription")]
    public long Subscription { get; set; }
    [JsonPropertyName("result")]
    public AppResult Result { get; set; }
}
