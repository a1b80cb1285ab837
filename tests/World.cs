using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

[CollectionDefinition("World")]
public class WorldCollection : ICollectionFixture<World>
{
}

/// <summary>
/// One process-wide world for the tests: HOME points at a fresh folder before anything reads the settings, the
/// service stand-in runs in process on port 4004, and everything printed is kept for the checks.
/// </summary>
public sealed class World : IDisposable
{
    private static readonly StringBuilder printed = new StringBuilder();
    private static readonly HttpClient http = new HttpClient();
    public static readonly string Home = Path.Combine(Path.GetTempPath(), "workspace-tests-" + Guid.NewGuid().ToString("N"));
    private static WebApplication service;

    public World()
    {
        Directory.CreateDirectory(Home);
        System.Environment.SetEnvironmentVariable("HOME", Home);
        Console.SetOut(new Recorder());
        StartService(null);
    }

    public static string DataPath => Path.Combine(Home, "data.json");

    /// <summary>
    /// Restarts the service on the seed, or on the given stored data.
    /// </summary>
    public static void StartService(string data)
    {
        StopService();
        File.Delete(DataPath);
        if (data != null)
            File.WriteAllText(DataPath, data);
        // Started and stopped off the main thread, so the service never waits on the frames' context.
        service = Task.Run(() => LocalService.Start(DataPath)).Result;
    }

    public static void StopService()
    {
        Task.Run(() => service?.StopAsync() ?? Task.CompletedTask).Wait();
        service = null;
    }

    /// <summary>
    /// Loads the start scene on a fresh service (or the given data) and runs frames until loading is Ready.
    /// </summary>
    public static GameManager Start(string data = null)
    {
        Leave();
        StartService(data);
        Player.Load();
        var gameManager = UnityEngine.Object.FindFirstObjectByType<GameManager>();
        Assert.True(Until(() => gameManager.initHttp.appInstallationStates == AppInstallationStates.Ready, 90), "loading did not end Ready");
        return gameManager;
    }

    /// <summary>
    /// The scene being left keeps no websocket open.
    /// </summary>
    public static void Leave()
    {
        var client = UnityEngine.Object.FindFirstObjectByType<WebSocketClient>();
        client?.SetAutoReconnect(false);
        client?.Disconnect();
    }

    public static bool Until(Func<bool> condition, float seconds = 20) => PlayerLoop.RunUntil(condition, seconds);

    public static void Run(params string[] commands)
    {
        foreach (var command in commands)
            Player.Execute(command);
    }

    public static GameObject Find(string path) => Player.Find(path);

    /// <summary>
    /// The mouse command that puts the pointer where the main camera shows a world point.
    /// </summary>
    public static string MouseAt(Vector3 point)
    {
        var viewport = Camera.main.WorldToViewportPoint(point);
        return FormattableString.Invariant($"mouse {viewport.x * 1920f} {viewport.y * 1080f}");
    }

    public static JsonNode State() => JsonNode.Parse(http.GetStringAsync("http://localhost:4004/state").Result)["workspaces"];

    public static void Notify(string json) => http.PostAsync("http://localhost:4004/notify", new StringContent(json)).Wait();

    public static string Printed
    {
        get
        {
            lock (printed)
                return printed.ToString();
        }
    }

    public static void ClearPrinted()
    {
        lock (printed)
            printed.Clear();
    }

    public static bool WasPrinted(string text) => Printed.Contains(text);

    public void Dispose()
    {
        Leave();
        StopService();
    }

    private sealed class Recorder : TextWriter
    {
        public override Encoding Encoding => Encoding.UTF8;

        public override void Write(char value)
        {
            lock (printed)
                printed.Append(value);
        }

        public override void Write(string value)
        {
            lock (printed)
                printed.Append(value);
        }

        public override void WriteLine(string value) => Write(value + "\n");
    }
}

/// <summary>
/// The tests' own pages on http://localhost:4011/ while it is open: a path ending in .png answers a 16x16 PNG
/// image, any other path a page titled after it; every request's path is counted.
/// </summary>
public sealed class Pages : IDisposable
{
    private static readonly byte[] Icon = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAIAAACQkWg2AAAAF0lEQVR4nGP4z8BAEiJN9aiGUQ1DSgMAkPn/Afnh+ngAAAAASUVORK5CYII=");
    private readonly HttpListener listener = new HttpListener();
    private readonly ConcurrentQueue<string> requests = new ConcurrentQueue<string>();

    public Pages()
    {
        listener.Prefixes.Add("http://localhost:4011/");
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                var path = context.Request.Url.AbsolutePath;
                requests.Enqueue(path);
                var body = path.EndsWith(".png") ? Icon : Encoding.UTF8.GetBytes($"<html><head><title>{path.Trim('/')}</title></head></html>");
                context.Response.ContentType = path.EndsWith(".png") ? "image/png" : "text/html";
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        });
    }

    public int Count(string path) => requests.Count(p => p == path);

    public void Dispose() => listener.Stop();
}
