// Stand-in for the desktop service, the portfolio server and the analytics endpoint the program talks to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public static class LocalService
{
    private static readonly JsonSerializerOptions Indented = new JsonSerializerOptions { WriteIndented = true };

    public static WebApplication Start(string dataPath, string urls = "http://localhost:4004")
    {
        Service s = new Service(dataPath);
        WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.ClearProviders();
        WebApplication app = builder.Build();
        app.Urls.Add(urls);
        s.Stopping = app.Lifetime.ApplicationStopping;
        app.UseWebSockets();
        app.MapPost("/rpc", s.Rpc);
        app.MapGet("/ws", s.Socket);
        app.MapPost("/notify", async ctx =>
        {
            int reached = await s.Send(await new StreamReader(ctx.Request.Body).ReadToEndAsync(), null);
            await ctx.Response.WriteAsync(reached.ToString());
        });
        app.MapGet("/about", () => "ready");
        app.MapGet("/api/properties/managers", () => s.Json(d => new JsonObject { ["managers"] = d["managers"].DeepClone() }));
        app.MapGet("/api/properties", (HttpContext ctx) => s.Json(d => new JsonObject
        {
            ["properties"] = new JsonArray(d["properties"].AsArray().Where(p => Str(p["managerId"]) == ctx.Request.Query["filter"])
                .Select(p => { JsonObject c = p.DeepClone().AsObject(); c.Remove("managerId"); return (JsonNode)c; }).ToArray())
        }));
        // A fixed page holding only a heading, where the portfolio server serves its actual
        // portfolio page.
        app.MapGet("/", () => Results.Content("<html><head><title>Portfolio</title></head><body><h1>Portfolio</h1></body></html>", "text/html"));
        app.MapPost("/capture/", async (HttpContext ctx) =>
        {
            JsonNode e = await JsonNode.ParseAsync(ctx.Request.Body);
            Console.WriteLine("capture: " + Str(e?["event"]) + " " + (e?["properties"]?.ToJsonString() ?? "{}"));
            // Each event is only printed to the console and the reply is always {"status":1},
            // whereas an analytics endpoint records the events it captures.
            return Results.Text("{\"status\":1}", "application/json");
        });
        app.MapGet("/state", () => s.Json(d => new JsonObject { ["workspaces"] = d["workspaces"].DeepClone() }));
        app.StartAsync().GetAwaiter().GetResult();
        Console.WriteLine("local service on " + urls + ", data in " + Path.GetFullPath(dataPath));
        return app;
    }

    public static void Main(string[] args)
    {
        WebApplication app = Start(args.Length > 0 ? args[0] : "data.json");
        app.WaitForShutdown();
    }

    private static string Str(JsonNode node)
    {
        return node?.ToString();
    }

    private sealed class Service
    {
        public CancellationToken Stopping;
        private readonly object gate = new object();
        private readonly SemaphoreSlim sending = new SemaphoreSlim(1);
        private readonly List<WebSocket> sockets = new List<WebSocket>();
        private readonly string path;
        private readonly JsonObject data;

        public Service(string dataPath)
        {
            path = Path.GetFullPath(dataPath);
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.Copy(Path.Combine(AppContext.BaseDirectory, "seed.json"), path);
            }
            data = (JsonObject)JsonNode.Parse(File.ReadAllText(path));
        }

        public IResult Json(Func<JsonObject, JsonNode> read)
        {
            lock (gate)
            {
                return Results.Text(read(data).ToJsonString(), "application/json");
            }
        }

        public async Task Rpc(HttpContext ctx)
        {
            JsonNode request = await JsonNode.ParseAsync(ctx.Request.Body);
            string method = Str(request["method"]);
            Console.WriteLine("rpc: " + method);
            JsonObject answer = new JsonObject { ["jsonrpc"] = "2.0", ["id"] = request["id"]?.DeepClone() };
            lock (gate)
            {
                JsonNode result = Call(method, request["params"] as JsonObject ?? new JsonObject(), out JsonObject error);
                answer[error == null ? "result" : "error"] = error ?? new JsonObject { ["data"] = result?.DeepClone() };
            }
            ctx.Response.ContentType = "application/json";
            await ctx.Response.WriteAsync(answer.ToJsonString());
        }

        private JsonNode Call(string method, JsonObject p, out JsonObject error)
        {
            error = null;
            JsonArray spaces = data["workspaces"].AsArray();
            JsonObject given = p["workspace"] as JsonObject;
            JsonObject space = Find(spaces, given?["id"]);
            switch (method)
            {
                case "app_get_workspaces":
                    return spaces;
                case "app_create_workspace":
                    space = new JsonObject
                    {
                        ["id"] = Guid.NewGuid().ToString(), ["name"] = given?["name"]?.DeepClone(),
                        ["settings"] = given?["settings"]?.DeepClone(), ["windows"] = new JsonArray(), ["apps"] = new JsonObject()
                    };
                    spaces.Add(space);
                    break;
                case "app_update_workspace":
                    if (space == null)
                    {
                        error = Error(-32602, "Unknown workspace: " + Str(given?["id"]));
                        return null;
                    }
                    space["name"] = given["name"]?.DeepClone();
                    space["settings"] = given["settings"]?.DeepClone();
                    space["windows"] = given["windows"]?.DeepClone() ?? new JsonArray();
                    break;
                case "app_delete_workspace":
                    spaces.Remove(space);
                    Save();
                    return new JsonObject { ["id"] = given?["id"]?.DeepClone() };
                case "app_save_window":
                    JsonObject window = p["window"] as JsonObject;
                    space = Find(spaces, p["workspace_id"]) ?? spaces.FirstOrDefault() as JsonObject;
                    if (window == null || space == null)
                    {
                        error = Error(-32602, "No window or no workspace");
                        return null;
                    }
                    string appId = Str(window["props"]?["appid"]) ?? "";
                    JsonObject apps = (JsonObject)(space["apps"] ??= new JsonObject());
                    JsonNode app = apps[appId] ??= new JsonObject { ["name"] = "", ["url"] = "", ["settings"] = new JsonArray() };
                    JsonArray list = (JsonArray)(app["settings"] ??= new JsonArray());
                    int at = list.ToList().FindIndex(n => Str(n?["id"]) == Str(window["id"]));
                    if (at >= 0)
                    {
                        list[at] = window.DeepClone();
                    }
                    else
                    {
                        list.Add(window.DeepClone());
                    }
                    Save();
                    return window;
                default:
                    error = Error(-32601, "Method not found: " + method);
                    return null;
            }
            Save();
            return space;
        }

        private static JsonObject Find(JsonArray spaces, JsonNode id)
        {
            return id == null ? null : spaces.OfType<JsonObject>().FirstOrDefault(w => Str(w["id"]) == Str(id));
        }

        private static JsonObject Error(int code, string message)
        {
            return new JsonObject { ["code"] = code, ["message"] = message };
        }

        private void Save()
        {
            File.WriteAllText(path, data.ToJsonString(Indented));
        }

        public async Task Socket(HttpContext ctx)
        {
            if (!ctx.WebSockets.IsWebSocketRequest)
            {
                ctx.Response.StatusCode = 400;
                return;
            }
            WebSocket socket = await ctx.WebSockets.AcceptWebSocketAsync();
            lock (gate)
            {
                sockets.Add(socket);
            }
            byte[] buffer = new byte[8192];
            MemoryStream message = new MemoryStream();
            try
            {
                for (WebSocketReceiveResult r; (r = await socket.ReceiveAsync(buffer, Stopping)).MessageType != WebSocketMessageType.Close;)
                {
                    message.Write(buffer, 0, r.Count);
                    if (r.EndOfMessage)
                    {
                        string text = Encoding.UTF8.GetString(message.ToArray());
                        message.SetLength(0);
                        Console.WriteLine("ws: " + text);
                        await Send(text, socket);
                    }
                }
            }
            catch (Exception)
            {
            }
            lock (gate)
            {
                sockets.Remove(socket);
            }
            await Guarded(() => socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None));
        }

        public async Task<int> Send(string text, WebSocket except)
        {
            WebSocket[] targets;
            lock (gate)
            {
                targets = sockets.Where(x => x != except).ToArray();
            }
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            int reached = 0;
            foreach (WebSocket socket in targets)
            {
                reached += await Guarded(() => socket.SendAsync(bytes, WebSocketMessageType.Text, true, Stopping)) ? 1 : 0;
            }
            return reached;
        }

        private async Task<bool> Guarded(Func<Task> act)
        {
            await sending.WaitAsync();
            try
            {
                await act();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                sending.Release();
            }
        }
    }
}
