using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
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
        service = LocalService.Start(DataPath);
    }

    public static void StopService()
    {
        service?.StopAsync().Wait();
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
