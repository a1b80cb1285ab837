using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Telemetry;

public static class TelemetryHelper
{
    /// <summary>
    /// Records a caught exception on the activity; isError also marks the activity as failed.
    /// </summary>
    public static void SetCatchExceptionTag(Activity activity, Exception exception, string operation, bool isError = true)
    {
        activity?.SetTag("exception.operation", operation);
        activity?.SetTag("exception.type", exception.GetType().Name);
        activity?.SetTag("exception.message", exception.Message);
        if (isError)
        {
            activity?.SetStatus(ActivityStatusCode.Error, exception.Message);
        }
    }

    /// <summary>
    /// Fetches every workspace through execute, traced; isRefresh marks a fetch after the first one.
    /// </summary>
    public static Task GetAllWorkspace(Func<Activity, Task> execute, bool isRefresh)
    {
        return TracingUtility.TraceOperationAsync("workspace.get_all", execute, new Dictionary<string, object>
        {
            { "component", "InitHttp" },
            { "operation.type", "get_all_workspace" },
            { "workspace.refresh", isRefresh }
        });
    }
}
