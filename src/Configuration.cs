/*
 * Holds one application-wide settings object, read from config.json under the user profile's
 * appstore/AppStorage folder. When that file is missing, it is seeded from the Resources text
 * asset Config/config. The JSON is deserialized with System.Text.Json into Config, whose
 * snake_case keys map through JsonPropertyName. The getters replace "{env}" in URL templates with
 * the configured environment. UpdateConfig swaps the object in memory and writes it back indented.
 * Load failures are only logged and leave _config null, and any getter that reads it then throws.
 */
using System;
using System.IO;
using System.Text.Json;
using UnityEngine;
using System.Collections.Generic;
using System.Text.Json.Serialization;

public class Configuration
{
    /// <summary>
    /// The static initializer builds the instance, so LoadConfig runs once when the type is first
    /// used.
    /// </summary>
    private static readonly Configuration _instance = new Configuration();
    public static Configuration Instance => _instance;
    private Config _config;

    private Configuration()
    {
        LoadConfig();
    }

    private void LoadConfig()
    {
        try
        {
            // Use AppStorage folder
            string appStoragePath = Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile),
                "appstore",
                "AppStorage",
                "config.json"
            );
            
            // Ensure directory exists
            Directory.CreateDirectory(Path.GetDirectoryName(appStoragePath));
            
            // If config doesn't exist, try to copy from Resources
            if (!File.Exists(appStoragePath))
            {
                // Resources paths omit the file extension.
                var defaultConfig = Resources.Load<TextAsset>("Config/config");
                if (defaultConfig != null)
                {
                    File.WriteAllText(appStoragePath, defaultConfig.text);
                    Debug.Log($"Created default config at: {appStoragePath}");
                }
                else
                {
                    Debug.LogWarning("Default config.json not found in Resources/Config/");
                }
            }
            
            // Checked again because the seeding step may have found no default asset.
            if (File.Exists(appStoragePath))
            {
                string jsonContent = File.ReadAllText(appStoragePath);
                _config = JsonSerializer.Deserialize<Config>(jsonContent);
            }
            else
            {
                Debug.LogWarning($"Config file not found at: {appStoragePath}");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"Failed to load config: {ex.Message}");
        }
    }

    public Config GetConfig()
    {
        return _config;
    }

    public string GetReleaseUrl()
    {
        // Replaces every "{env}" with Environment; for example, "staging" turns
        // "releases/{env}/latest" into "releases/staging/latest". The two URL getters below work
        // the same way.
        return _config.ReleaseUrl.Replace("{env}", _config.Environment);
    }

    public Environment GetEnvironment()
    {
        return EnumHelper.ParseEnvironment(_config.Environment);
    }

    public string GetDatabaseReleaseUrl()
    {
        return _config.DatabaseReleaseUrl.Replace("{env}", _config.Environment);
    }

    public string GetAppstoreReleaseUrl()
    {
        return _config.AppstoreReleaseUrl.Replace("{env}", _config.Environment);
    }

    /// <summary>
    /// A null argument falls back to the configured environment. An environment with no entry
    /// returns null.
    /// </summary>
    public string GetAppVersion(string environment = null)
    {
        var env = environment ?? _config.Environment;

        if (_config.AppVersions.ContainsKey(env))
        {
            return _config.AppVersions[env];
        }

        return null;
    }

    /// <summary>
    /// A missing analytics section yields a new disabled AnalyticsConfig. It is not stored back
    /// into _config.
    /// </summary>
    public AnalyticsConfig GetAnalyticsConfig()
    {
        var analytics = _config.Analytics;

        if (analytics == null)
        {
            analytics = new AnalyticsConfig();
            analytics.Enabled = false;
        }

        return analytics;
    }

    public void SaveConfig()
    {
        try
        {
            // Use AppStorage folder
            string appStoragePath = Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile),
                "appstore",
                "AppStorage",
                "config.json"
            );
            
            var options = new JsonSerializerOptions { WriteIndented = true };
            string jsonContent = JsonSerializer.Serialize(_config, options);
            File.WriteAllText(appStoragePath, jsonContent);
            Debug.Log($"Config file updated successfully at: {appStoragePath}");
        }
        catch (Exception ex)
        {
            Debug.LogError($"Failed to save config: {ex.Message}");
        }
    }

    /// <summary>
    /// The in-memory config is replaced even if the save that follows fails and is only logged.
    /// </summary>
    public void UpdateConfig(Config newConfig)
    {
        _config = newConfig;
        SaveConfig();
    }
}

public class Config
{
    [JsonPropertyName("appstore_api_url")]
    public string AppstoreApiUrl { get; set; }
    
    [JsonPropertyName("websocket_server_address")]
    public string WebSocketServerAddress { get; set; }

    [JsonPropertyName("environment")]
    public string Environment { get; set; }

    [JsonPropertyName("release_url")]
    public string ReleaseUrl { get; set; }

    [JsonPropertyName("database_release_url")]
    public string DatabaseReleaseUrl { get; set; }

    [JsonPropertyName("appstore_release_url")]
    public string AppstoreReleaseUrl { get; set; }

    [JsonPropertyName("app_versions")]
    public Dictionary<string, string> AppVersions { get; set; }

    [JsonPropertyName("appstore_version")]
    public string AppstoreVersion { get; set; }

    [JsonPropertyName("launcher_version")]
    public string LauncherVersion { get; set; }

    [JsonPropertyName("analytics")]
    public AnalyticsConfig Analytics { get; set; }
}
