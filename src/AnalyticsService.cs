/*
 * Sends analytics events and exceptions as JSON POSTs to the host's capture endpoint through one
 * HttpClient held by an eagerly created singleton. The constructor fixes a per-device distinct ID,
 * read from or saved to a file under the user profile, and that ID tags every payload. Initialize
 * with a non-empty key stores key and host and then sends application_started. An empty key turns
 * sending off until SetEnabled(true) is called. CaptureEvent and CaptureException both add device
 * and version properties, log failed requests instead of throwing, and CaptureException turns
 * stack traces into frame lists through ParseStackTrace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

public class AnalyticsService
{
    /// <summary>
    /// The static initializer runs the constructor, and with it the ID file access, once per
    /// process, before Instance is first read.
    /// </summary>
    private static readonly AnalyticsService _instance = new AnalyticsService();
    public static AnalyticsService Instance => _instance;

    private string _apiKey;
    private string _apiHost;
    /// <summary>
    /// Starts true, so events captured before Initialize are sent with the constructor's key and
    /// host. Only an empty key in Initialize or SetEnabled(false) turns sending off.
    /// </summary>
    private bool _enabled = true;
    private readonly string _distinctId;
    private readonly HttpClient _httpClient;

    private AnalyticsService()
    {
        _apiKey = "phc_placeholder"; // Placeholder - will be updated with user's key
        _apiHost = "https://app.posthog.com";
        _distinctId = GenerateDistinctId();
        _httpClient = new HttpClient();
    }

    public async Task Initialize(string apiKey, string apiHost = "https://app.posthog.com")
    {
        // Disabling returns before the new key and host are stored, so those keep their earlier
        // values and the start event is skipped.
        if (string.IsNullOrEmpty(apiKey))
        {
            Debug.LogError("PostHog API key is empty. Analytics will be disabled.");
            _enabled = false;
            return;
        }

        _apiKey = apiKey;
        _apiHost = apiHost;

        // The start event is awaited, so Initialize completes only after that POST finishes or its
        // failure is logged.
        await CaptureEvent("application_started", new Dictionary<string, object>
        {
            { "app_version", Configuration.Instance.GetConfig().AppstoreVersion },
            { "environment", Configuration.Instance.GetConfig().Environment },
            { "platform", SystemInfo.operatingSystem }
        });

        Debug.Log("PostHog analytics initialized successfully.");
    }

    public void SetEnabled(bool enabled)
    {
        _enabled = enabled;
    }

    public async Task CaptureEvent(string eventName, Dictionary<string, object> properties = null)
    {
        if (!_enabled) return;

        try
        {
            // Copying keeps the common keys added below out of the caller's dictionary. Those keys
            // overwrite any caller values with the same names.
            var eventProperties = properties != null ? new Dictionary<string, object>(properties) : new Dictionary<string, object>();

            // Add common properties
            eventProperties["os"] = SystemInfo.operatingSystem;
            eventProperties["os_version"] = SystemInfo.operatingSystem;
            eventProperties["app_version"] = Configuration.Instance.GetConfig().AppstoreVersion;
            eventProperties["device_model"] = SystemInfo.deviceModel;

            // Serializes to api_key, event, distinct_id, properties and a round-trip ("o") UTC
            // timestamp. @event is needed because event is a C# keyword.
            var eventData = new
            {
                api_key = _apiKey,
                @event = eventName,
                distinct_id = _distinctId,
                properties = eventProperties,
                timestamp = DateTime.UtcNow.ToString("o")
            };

            var jsonContent = new StringContent(JsonConvert.SerializeObject(eventData), System.Text.Encoding.UTF8, "application/json");
            // A non-success status is only logged. Transport and serialization exceptions land in
            // the catch below, so the returned task does not fault from this block.
            var response = await _httpClient.PostAsync($"{_apiHost}/capture/", jsonContent);

            if (!response.IsSuccessStatusCode)
            {
                Debug.LogError($"Failed to send analytics event: {eventName}. Status code: {response.StatusCode}");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"Error sending analytics event: {ex.Message}");
        }
    }

    public async Task CaptureException(Exception exception, Dictionary<string, object> properties = null)
    {
        if (!_enabled || exception == null) return;

        try
        {
            // Here the supplied dictionary is written to directly, so $exception_list and the
            // device keys are added to the caller's object.
            var eventProperties = properties ?? new Dictionary<string, object>();

            // Parse stack trace into frames array
            var stackFrames = ParseStackTrace(exception.StackTrace);

            // Create exception_list with stack trace
            var exceptionObject = new Dictionary<string, object>
            {
                { "type", exception.GetType().Name },
                { "value", exception.Message ?? "No message" },
                { "stacktrace", new Dictionary<string, object>
                    {
                        { "type", "resolved" },
                        { "frames", stackFrames }
                    }
                }
            };

            // Add inner exception if present
            if (exception.InnerException != null)
            {
                // Only one level of inner exception is reported, under cause, and deeper
                // InnerException chains are not walked.
                var innerFrames = ParseStackTrace(exception.InnerException.StackTrace);
                exceptionObject["cause"] = new Dictionary<string, object>
                {
                    { "type", exception.InnerException.GetType().Name },
                    { "value", exception.InnerException.Message ?? "No message" },
                    { "stacktrace", new Dictionary<string, object>
                        {
                            { "type", "resolved" },
                            { "frames", innerFrames }
                        }
                    }
                };
            }

            // The list holds exactly one object: the outer exception, with any inner one nested
            // under cause.
            eventProperties["$exception_list"] = new Dictionary<string, object>[] { exceptionObject };
            eventProperties["os"] = SystemInfo.operatingSystem;
            eventProperties["os_version"] = SystemInfo.operatingSystem;
            eventProperties["app_version"] = Configuration.Instance.GetConfig().AppstoreVersion;
            eventProperties["device_model"] = SystemInfo.deviceModel;

            // Send the exception directly without using CaptureEvent to avoid nesting
            var eventData = new
            {
                api_key = _apiKey,
                @event = "$exception",
                distinct_id = _distinctId,
                properties = eventProperties,
                timestamp = DateTime.UtcNow.ToString("o")
            };

            var jsonContent = new StringContent(JsonConvert.SerializeObject(eventData), System.Text.Encoding.UTF8, "application/json");
            var response = await _httpClient.PostAsync($"{_apiHost}/capture/", jsonContent);

            if (!response.IsSuccessStatusCode)
            {
                Debug.LogError($"Failed to send exception to PostHog. Status code: {response.StatusCode}");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"Error sending exception to PostHog: {ex.Message}");
        }
    }

    /// <summary>
    /// Turns a stack trace string into frame dictionaries, oldest first. A null or empty trace
    /// yields one Unknown.Method frame, so the result is never empty.
    /// </summary>
    private List<Dictionary<string, object>> ParseStackTrace(string stackTrace)
    {
        if (string.IsNullOrEmpty(stackTrace))
        {
            return new List<Dictionary<string, object>>
            {
                new Dictionary<string, object>
                {
                    { "raw_id", Guid.NewGuid().ToString("N") },
                    { "mangled_name", "Unknown.Method" },
                    { "in_app", true },
                    { "resolved_name", "Unknown.Method" },
                    { "lang", "csharp" },
                    { "resolved", true }
                }
            };
        }

        var frames = new List<Dictionary<string, object>>();
        // Splits on line feed only. A trailing carriage return is removed by the Trim below.
        var lines = stackTrace.Split(new[] { '\n' }, StringSplitOptions.None);

        // PostHog expects frames in reverse order (oldest call first)
        for (int i = lines.Length - 1; i >= 0; i--)
        {
            var line = lines[i].Trim();
            if (string.IsNullOrEmpty(line)) continue;

            // Parse C# stack trace line format: "at Namespace.Class.Method() in File.cs:line 123"
            string methodName = "Unknown.Method";
            bool inApp = true;

            if (line.StartsWith("at "))
            {
                var atIndex = line.IndexOf('(');
                if (atIndex > 3)
                {
                    methodName = line.Substring(3, atIndex - 3).Trim();
                    // Check for system/framework namespaces
                    inApp = !methodName.StartsWith("System.") &&
                            !methodName.StartsWith("Microsoft.") &&
                            !methodName.StartsWith("Godot.");
                }
            }

            // line is the 1-based position of this text line within the trace string, not a source
            // line. Skipped blank lines still count.
            frames.Add(new Dictionary<string, object>
            {
                { "raw_id", Guid.NewGuid().ToString("N") },
                { "mangled_name", methodName },
                { "in_app", inApp },
                { "resolved_name", methodName },
                { "lang", "csharp" },
                { "resolved", true },
                { "line", i + 1 }
            });
        }

        return frames;
    }

    private string GenerateDistinctId()
    {
        // Use a persistent device ID or generate a new one
        var deviceIdPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile) + "/appstore/AppStorage/analytics_id.txt";
        // An existing file's trimmed contents are returned, so the ID stays the same across runs.
        if (File.Exists(deviceIdPath))
        {
            return File.ReadAllText(deviceIdPath).Trim();
        }

        var newId = Guid.NewGuid().ToString();
        try
        {
            // If the write throws, the error is logged and the new GUID lasts only for this
            // process, so the next run creates another.
            File.WriteAllText(deviceIdPath, newId);
        }
        catch (Exception ex)
        {
            Debug.LogError($"Failed to save analytics ID: {ex.Message}");
        }
        return newId;
    }
}
