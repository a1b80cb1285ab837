/*
 * Wraps each call in a JSON-RPC 2.0 envelope, posts it as UTF-8 JSON to the one URL given at
 * construction, and returns the parsed answer. It throws on a non-success HTTP status, or when the
 * answer carries an error, with the method name in the message. Every instance shares the static
 * HttpClient and serializer options, while each instance numbers its own requests.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Sends JSON-RPC 2.0 requests to the desktop service over HTTP; an error answer throws.
/// </summary>
public class HttpRequestNode
{
    private static readonly HttpClient httpClient = new HttpClient();
    private static readonly JsonSerializerOptions options = new JsonSerializerOptions { PropertyNamingPolicy = new LowercaseNamingPolicy() };
    private readonly string url;
    private int requestId;

    public HttpRequestNode(string url)
    {
        this.url = url;
    }

    public async Task<JsonRpcResponse> SendJsonRpcRequestAsync(string method, object payload)
    {
        // Interlocked keeps ids distinct across concurrent calls, starting at 1. The @ lets the
        // keyword serve as the property name, so the key is params.
        var request = new { jsonrpc = "2.0", id = Interlocked.Increment(ref requestId), method, @params = payload };
        var content = new StringContent(JsonSerializer.Serialize(request, options), Encoding.UTF8, "application/json");
        using var answer = await httpClient.PostAsync(url, content);
        answer.EnsureSuccessStatusCode();

        var response = JsonSerializer.Deserialize<JsonRpcResponse>(await answer.Content.ReadAsStringAsync());
        if (response.Error.HasValue)
        {
            throw new Exception($"{method}: {response.Error.Value.GetProperty("message").GetString()}");
        }

        return response;
    }
}
