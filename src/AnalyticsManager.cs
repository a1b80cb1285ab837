/*
 * Forwards game telemetry to the AnalyticsService singleton, turning button clicks, window open
 * and close, app launches, errors, user actions and screen views into named events with property
 * dictionaries. Awake keeps the first instance as the static Instance and starts service
 * initialization from the analytics configuration section. The button, window and app-launch
 * helpers add the configured environment and catch their own failures so that these only log. The
 * plain Track methods start the service call without awaiting it, and the Async variants return
 * its task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;


public class AnalyticsManager : MonoBehaviour
{
    public static AnalyticsManager Instance { get; private set; }
    public GameManager gameManager;

    public void Awake()
    {
        gameManager = FindFirstObjectByType<GameManager>();

        // The first AnalyticsManager to wake becomes Instance. Any later one destroys its own
        // GameObject and returns before initialization, so initialization only starts from the
        // first instance.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        // The task is not awaited, so Awake returns while the service may still be initializing.
        InitializeAnalyticsAsync();
    }

    private async Task InitializeAnalyticsAsync()
    {
        var analyticsConfig = Configuration.Instance.GetAnalyticsConfig();
        // A section with enabled false passes an empty key, which turns sending off.
        await AnalyticsService.Instance.Initialize(analyticsConfig.Enabled ? analyticsConfig.ApiKey : "", analyticsConfig.Host);
        Debug.Log("Analytics initialized with PostHog");
    }

    public void TrackEvent(string eventName, Dictionary<string, object> properties = null)
    {
        // The service task is not awaited, so this returns at once. Send failures are logged
        // inside the service rather than thrown here.
        AnalyticsService.Instance.CaptureEvent(eventName, properties);
    }

    public async Task TrackEventAsync(string eventName, Dictionary<string, object> properties = null)
    {
        await AnalyticsService.Instance.CaptureEvent(eventName, properties);
    }

    public void TrackButtonClick(string buttonName)
    {
        // The try covers building the properties, including the Configuration lookups, so a
        // failure there is logged instead of reaching the caller.
        try
        {
            TrackEvent("button_clicked", new Dictionary<string, object> {
                { "button_name", buttonName },
                { "environment", Configuration.Instance.GetConfig().Environment },
            });
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to track button click for " + buttonName + ": " + e.Message);
        }
    }

    public void TrackWindowOpened(WindowEntity windowEntity)
    {
        try
        {
            // Nothing is sent until installation state is Ready, and the window whose settings
            // guid equals "tutorialguid" is never tracked.
            if (gameManager.initHttp.appInstallationStates != AppInstallationStates.Ready || windowEntity.windowSettings.guid.Equals("tutorialguid"))
            {
                return;
            }

            TrackEvent("window_opened", new Dictionary<string, object> {
                { "window_name", windowEntity.windowSettings.title },
                { "window_type", windowEntity.windowType.ToString() },
                { "environment", Configuration.Instance.GetConfig().Environment },
            });

            Debug.Log($"Tracked window opened: {windowEntity.windowSettings.title} of type {windowEntity.windowType}");
        }
        catch
        {
            Debug.LogError("Failed to track window opened for " + windowEntity.windowSettings.title);
        }
    }

    public void TrackWindowClosed(WindowEntity windowEntity)
    {
        try
        {
            // Duration is local now minus windowOpenTime, truncated by the int cast: a window open
            // 90.7 seconds reports 90.
            var timeOpen = DateTime.Now - windowEntity.windowOpenTime;
            var secondsOpen = (int)timeOpen.TotalSeconds;

            TrackEvent("window_closed", new Dictionary<string, object> {
                { "window_name", windowEntity.windowSettings.title },
                { "window_type", windowEntity.windowType.ToString() },
                { "duration_seconds", secondsOpen },
                { "environment", Configuration.Instance.GetConfig().Environment },
            });
        }
        catch
        {
            Debug.LogError("Failed to track window closed for " + windowEntity.windowSettings.title);
        }
    }

    public void TrackAppLaunched(string appId, string appName)
    {
        try
        {
            TrackEvent("app_launched", new Dictionary<string, object> {
                { "app_id", appId },
                { "app_name", appName },
                { "environment", Configuration.Instance.GetConfig().Environment },
            });
        }
        catch
        {
            Debug.LogError("Failed to track app launched for " + appName);
        }

    }

    public void TrackError(string errorType, string errorMessage)
    {
        // The Exception is created but never thrown, so its stack trace is empty and the service
        // reports a single Unknown.Method frame.
        var exception = new Exception(errorMessage);
        CaptureException(exception, new Dictionary<string, object>
        {
            { "error_type", errorType }
        });
    }

    public void TrackError(string errorType, string errorMessage, Dictionary<string, object> properties)
    {
        var exception = new Exception(errorMessage);
        // Copying into a new dictionary leaves the caller's object untouched. error_type is
        // written after the copy, so a caller key of that name is replaced.
        var errorProperties = new Dictionary<string, object>();

        if (properties != null)
        {
            foreach (var prop in properties)
            {
                errorProperties[prop.Key] = prop.Value;
            }
        }

        errorProperties["error_type"] = errorType;
        CaptureException(exception, errorProperties);
    }

    public void CaptureException(Exception exception, Dictionary<string, object> properties = null)
    {
        AnalyticsService.Instance.CaptureException(exception, properties);
    }

    public async Task CaptureExceptionAsync(Exception exception, Dictionary<string, object> properties = null)
    {
        await AnalyticsService.Instance.CaptureException(exception, properties);
    }

    public void TrackUserAction(string actionName, Dictionary<string, object> properties = null)
    {
        // A supplied dictionary is used directly, so the caller's own dictionary gains or
        // overwrites action_name.
        var actionProperties = properties ?? new Dictionary<string, object>();
        actionProperties["action_name"] = actionName;
        TrackEvent("user_action", actionProperties);
    }

    public void TrackScreenView(string screenName)
    {
        TrackEvent("screen_viewed", new Dictionary<string, object>
        {
            { "screen_name", screenName }
        });
    }
}
