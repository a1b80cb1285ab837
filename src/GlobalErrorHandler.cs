using UnityEngine;
using System;

public class GlobalErrorHandler : MonoBehaviour
{
    /// <summary>
    /// Awake runs before any Start, so crashes from earlier sessions are reported before most other
    /// startup code.
    /// </summary>
    public void Awake()
    {
        // Register for unhandled exceptions
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        
        // Check for previous crash reports
        CheckPreviousCrash();
    }

    private void OnDestroy()
    {
        // Unsubscribing stops a destroyed handler from still receiving exceptions through the
        // static AppDomain event.
        AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
    }

    private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // ExceptionObject may be a non-Exception object; such cases are ignored entirely.
        if (e.ExceptionObject is Exception ex)
        {
            try
            {
                // Use ErrorTracker to report the error
                ErrorTracker.Instance.TrackError(ex, "Unhandled Exception");
                
                // Also log to Unity console for local debugging
                Debug.LogError($"Unhandled exception: {ex.Message}");
                Debug.LogError($"Stack trace: {ex.StackTrace}");
            }
            catch (Exception reportingException)
            {
                // If error reporting fails, at least log to console
                Debug.LogError($"Failed to track unhandled exception: {reportingException.Message}");
                Debug.LogError($"Original exception: {ex.Message}");
                Debug.LogError($"Original stack trace: {ex.StackTrace}");
            }
        }
    }

    /// <summary>
    /// Each report is removed only after it has been tracked, so a failed report stays for the next
    /// launch.
    /// </summary>
    private void CheckPreviousCrash()
    {
        // Check for Unity crash reports
        if (CrashReport.reports.Length > 0)
        {
            foreach (var report in CrashReport.reports)
            {
                // The try sits inside the loop so one failing report does not stop the rest from
                // being handled.
                try
                {
                    // Report the previous crash
                    ErrorTracker.Instance.TrackError(
                        "UnityCrash",
                        $"The application crashed. Time: {report.time}", context: null
                    );
                    
                    // Remove the crash report after handling
                    report.Remove();
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Failed to track Unity crash: {ex.Message}");
                }
            }
        }
    }

    /// <summary>
    /// Manually report an exception to the error tracking system
    /// </summary>
    public void ReportCaughtException(Exception exception, string context = "")
    {
        try
        {
            ErrorTracker.Instance.TrackError(exception, context);
        }
        catch (Exception reportingEx)
        {
            Debug.LogError($"Failed to report caught exception: {reportingEx.Message}");
            // The exception may be null here, so its message is guarded.
            Debug.LogError($"Original exception: {exception?.Message ?? "null"}");
        }
    }
}
