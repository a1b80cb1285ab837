/*
 * Checks that first access to Configuration.Instance writes a default config file under the test
 * HOME. It checks that the websocket and release addresses come from that file. It also checks
 * that UpdateConfig writes a changed environment back to disk. Both tests share the process-wide
 * instance, so the second restores the development environment in a finally block for the tests
 * that run after it.
 */
using System.IO;
using Xunit;

[Collection("World")]
public class SettingsTests
{
    /// <summary>
    /// The World fixture sets HOME to World.Home before anything reads the settings, so this file
    /// belongs to this run alone.
    /// </summary>
    private static string ConfigPath => Path.Combine(World.Home, "appstore", "AppStorage", "config.json");

    [Fact]
    public void DefaultSettingsAreWrittenOnTheFirstRunAndRead()
    {
        var configuration = Configuration.Instance;

        Assert.True(File.Exists(ConfigPath));
        Assert.Equal("ws://127.0.0.1:4004/ws", configuration.GetConfig().WebSocketServerAddress);
        Assert.Equal("http://127.0.0.1:4004/releases/development", configuration.GetReleaseUrl());
        Assert.Equal("http://127.0.0.1:4004/releases/development/database", configuration.GetDatabaseReleaseUrl());
        Assert.Equal("http://127.0.0.1:4004/releases/development/appstore", configuration.GetAppstoreReleaseUrl());
        Assert.Equal(Environment.Development, configuration.GetEnvironment());
        Assert.Equal("1.0.0", configuration.GetAppVersion());
        Assert.Null(configuration.GetAppVersion("nowhere"));
    }

    [Fact]
    public void UpdateConfigSavesTheFile()
    {
        var config = Configuration.Instance.GetConfig();
        try
        {
            config.Environment = "Staging";
            Configuration.Instance.UpdateConfig(config);

            Assert.Contains("\"Staging\"", File.ReadAllText(ConfigPath));
            Assert.Equal(Environment.Staging, Configuration.Instance.GetEnvironment());
            // The release path takes the environment text as stored, so "Staging" keeps its
            // capital while GetEnvironment still maps it to the enum.
            Assert.Equal("http://127.0.0.1:4004/releases/Staging", Configuration.Instance.GetReleaseUrl());
        }
        finally
        {
            config.Environment = "development";
            Configuration.Instance.UpdateConfig(config);
        }
    }
}
