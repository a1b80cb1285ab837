/*
 * Maps jsonrpc, method and params JSON keys onto properties; params deserializes into its own
 * nested class.
 */
using System.Text.Json.Serialization;

public class JsonRpcWebsocketResponse
{
    [JsonPropertyName("jsonrpc")]
    public string JsonRpc { get; set; }
    [JsonPropertyName("method")]
    public string Method { get; set; }
    [JsonPropertyName("params")]
    public JsonRpcWebsocketParams Params { get; set; }
}
