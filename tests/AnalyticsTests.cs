/*
 * Starts a local HTTP listener on port 4010, points the shared analytics service at it and checks
 * the JSON bodies it posts: the start event, a custom event with its added device properties, a
 * captured exception with its stack frames, and silence once the key is empty. A background loop
 * parses each request body into a queue, and the test drains that queue with timeouts. The finally
 * block puts back the configured key and host, so later tests in the same collection use the usual
 * service.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// xUnit runs the tests of one collection one after another, which matters here because the
/// analytics service is a shared instance.
/// </summary>
[Collection("World")]
public class AnalyticsTests
{
    [Fact]
    public void EventsAndExceptionsGoToTheConfiguredHostUntilTheKeyIsEmpty()
    {
        using var listener = new HttpListener();
        listener.Prefixes.Add("http://localhost:4010/");
        listener.Start();
        var received = new BlockingCollection<JsonNode>();
        // Stopping the listener in the finally block makes the blocked GetContext throw, and that
        // ends this loop.
        Task.Run(() =>
        {
            while (listener.IsListening)
            {
                var context = listener.GetContext();
                received.Add(JsonNode.Parse(new StreamReader(context.Request.InputStream).ReadToEnd()));
                // Closing the response sends an empty reply, so the service's post can complete.
                context.Response.Close();
            }
        });
        var analytics = AnalyticsService.Instance;
        try
        {
            analytics.Initialize("test-key", "http://localhost:4010").Wait();
            // TryTake gives false if no body arrives within 5000 ms, and the assertion then fails.
            Assert.True(received.TryTake(out var started, 5000));
            Assert.Equal("application_started", (string)started["event"]);

            analytics.CaptureEvent("button_clicked", new Dictionary<string, object> { { "button_name", "portal" } }).Wait();
            Assert.True(received.TryTake(out var clicked, 5000));
            Assert.Equal("test-key", (string)clicked["api_key"]);
            Assert.Equal("portal", (string)clicked["properties"]["button_name"]);
            // app_version, os and device_model are not passed in by the caller, so the service
            // must add them to every event.
            Assert.Equal("1.0.0", (string)clicked["properties"]["app_version"]);
            Assert.NotNull(clicked["properties"]["os"]);
            Assert.NotNull(clicked["properties"]["device_model"]);

            try
            {
                // Parsing this string throws a real FormatException, so the exception carries a
                // genuine stack trace.
                int.Parse("not a number");
            }
            catch (Exception e)
            {
                analytics.CaptureException(e).Wait();
            }
            Assert.True(received.TryTake(out var failure, 5000));
            Assert.Equal("$exception", (string)failure["event"]);
            var exception = failure["properties"]["$exception_list"][0];
            Assert.Equal("FormatException", (string)exception["type"]);
            var frames = exception["stacktrace"]["frames"].AsArray();
            // Frames are expected oldest call first, with the test method at index 0 and the
            // throwing System method last, which is the reverse of Exception.StackTrace.
            Assert.StartsWith("AnalyticsTests.", (string)frames[0]["mangled_name"]);
            Assert.True((bool)frames[0]["in_app"]);
            Assert.StartsWith("System.", (string)frames[frames.Count - 1]["mangled_name"]);
            Assert.False((bool)frames[frames.Count - 1]["in_app"]);

            // With an empty key nothing may reach the listener within one second, not even a start
            // event.
            analytics.Initialize("", "http://localhost:4010").Wait();
            analytics.CaptureEvent("button_clicked").Wait();
            Assert.False(received.TryTake(out _, 1000));
        }
        finally
        {
            analytics.SetEnabled(true);
            var config = Configuration.Instance.GetAnalyticsConfig();
            analytics.Initialize(config.ApiKey, config.Host).Wait();
            listener.Stop();
        }
    }
}
