using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Singleton class for tracking and reporting errors from various parts of the application.
/// </summary>
public class ErrorTracker
{
    /// <summary>
    /// Created eagerly on first touch of the type, so every caller shares one instance with no
    /// locking.
    /// </summary>
    private static readonly ErrorTracker _instance = new ErrorTracker();
    public static ErrorTracker Instance => _instance;

    private ErrorTracker()
    {
    }

    /// <summary>
    /// Tracks an error with detailed information
    /// </summary>
    /// <param name="exception">The exception that occurred</param>
    /// <param name="context">Where the error occurred</param>
    public void TrackError(Exception exception, string context = null)
    {
        // A null exception is dropped silently; nothing is logged or sent.
        if (exception == null)
            return;

        // Log locally first
        Debug.LogError($"Error in {context ?? "unknown context"}: {exception.Message}");
        // The stack trace goes in its own log entry so the first entry stays one readable line.
        Debug.LogError(exception.StackTrace);

        // Send to analytics
        try
        {
            // With no analytics instance the error is only logged locally, never queued for later.
            if (AnalyticsManager.Instance != null)
            {
                var properties = new Dictionary<string, object>();
                
                // The "context" key is left out rather than sent empty, so analytics sees only
                // real contexts.
                if (!string.IsNullOrEmpty(context))
                {
                    properties["context"] = context;
                }

                AnalyticsManager.Instance.CaptureException(exception, properties);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"Failed to track error: {ex.Message}");
        }
    }

    /// <summary>
    /// Tracks a simple error message
    /// </summary>
    /// <param name="errorMessage">The error message</param>
    /// <param name="context">Where the error occurred</param>
    public void TrackError(string errorMessage, string context = null)
    {
        if (string.IsNullOrEmpty(errorMessage))
            return;

        // Log locally first
        Debug.LogError($"Error in {context ?? "unknown context"}: {errorMessage}");

        // Send to analytics
        try
        {
            if (AnalyticsManager.Instance != null)
            {
                // A fresh exception carries only the message; its stack trace is empty because it
                // is never thrown.
                var exception = new Exception(errorMessage);
                var properties = new Dictionary<string, object>();
                
                if (!string.IsNullOrEmpty(context))
                {
                    properties["context"] = context;
                }

                AnalyticsManager.Instance.CaptureException(exception, properties);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"Failed to track error: {ex.Message}");
        }
    }

    /// <summary>
    /// Tracks an error with a custom error type
    /// </summary>
    /// <param name="errorType">The type of error</param>
    /// <param name="errorMessage">The error message</param>
    /// <param name="context">Where the error occurred</param>
    public void TrackError(string errorType, string errorMessage, string context = null)
    {
        if (string.IsNullOrEmpty(errorMessage))
            return;

        // Log locally first
        Debug.LogError($"Error ({errorType}) in {context ?? "unknown context"}: {errorMessage}");

        // Send to analytics
        try
        {
            if (AnalyticsManager.Instance != null)
            {
                var exception = new Exception(errorMessage);
                // "error_type" is always sent, even when errorType is null or empty, unlike
                // "context".
                var properties = new Dictionary<string, object>
                {
                    { "error_type", errorType }
                };
                
                if (!string.IsNullOrEmpty(context))
                {
                    properties["context"] = context;
                }

                AnalyticsManager.Instance.CaptureException(exception, properties);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"Failed to track error: {ex.Message}");
        }
    }
}
