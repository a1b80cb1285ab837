using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// A JSON-RPC answer of the desktop service; the payload is in Result.Data.
/// </summary>
public class JsonRpcResponse
{
    [JsonPropertyName("result")]
    public JsonRpcResult Result { get; set; }
    [JsonPropertyName("error")]
    public JsonElement? Error { get; set; }
}
