using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using OpenTelemetry;
using OpenTelemetry.Trace;

namespace Telemetry
{
    /// <summary>
    /// Traces the program's operations as activities of its own source; the tracer provider listens to it.
    /// </summary>
    public static class TracingUtility
    {
        private static readonly ActivitySource activitySource = new ActivitySource("Workspace");
        private static readonly TracerProvider tracerProvider = Sdk.CreateTracerProviderBuilder().AddSource(activitySource.Name).Build();

        /// <summary>
        /// Runs the operation inside a new activity with the tags; a failure marks the activity and is rethrown.
        /// </summary>
        public static async Task TraceOperationAsync(string name, Func<Activity, Task> operation, Dictionary<string, object> tags)
        {
            using var activity = activitySource.StartActivity(name);
            foreach (var tag in tags)
            {
                activity?.SetTag(tag.Key, tag.Value);
            }

            try
            {
                await operation(activity);
            }
            catch (Exception e)
            {
                activity?.SetStatus(ActivityStatusCode.Error, e.Message);
                throw;
            }
        }

        public static void AddEvent(string name, Dictionary<string, object> attributes = null)
        {
            Activity.Current?.AddEvent(new ActivityEvent(name, tags: attributes == null ? null : new ActivityTagsCollection(attributes)));
        }
    }
}
