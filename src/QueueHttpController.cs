using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Runs the requests to the desktop service one after another, each once the one queued before it has finished.
/// </summary>
public class QueueHttpController : MonoBehaviour
{
    /// <summary>
    /// Set while a queued request runs, so that a request it queues in turn runs at once instead of waiting
    /// behind its own caller.
    /// </summary>
    private static readonly AsyncLocal<bool> isRunningQueued = new AsyncLocal<bool>();
    private PersistencyManager persistencyManager;
    private Task lastRequest = Task.CompletedTask;

    private void Awake()
    {
        persistencyManager = GetComponent<PersistencyManager>();
    }

    /// <summary>
    /// isClosed saves the window as closed (status 1); the last two arguments are left at their defaults by every
    /// caller.
    /// </summary>
    public Task QueueSaveRequest(WindowEntity windowEntity, bool saveTransform = false, bool isClosed = false, string title = "", int index = -1)
    {
        return Enqueue(() => persistencyManager.saveWindowController.SaveWindow(windowEntity, saveTransform, isClosed));
    }

    public Task QueueCreateWorkspace(WindowEntity windowEntity)
    {
        return Enqueue(() => persistencyManager.createWorkspaceController.CreateWorkspace(windowEntity));
    }

    public Task QueueDeleteWorkspaceRequest(WindowEntity windowEntity)
    {
        return Enqueue(() => persistencyManager.deleteWorkspaceController.DeleteWorkspace(windowEntity));
    }

    public Task QueueGetWorkspaceRequest()
    {
        return Enqueue(() => TelemetryHelper.GetAllWorkspace(persistencyManager.gameManager.initHttp.ExecuteGetAllWorkspaceAsync, true));
    }

    public Task QueueUpdateWorkspace(bool isDefaultSettings)
    {
        return Enqueue(() => persistencyManager.loadWorkspaceController.UpdateWorkspaceWindows(isDefaultSettings));
    }

    private Task Enqueue(Func<Task> request)
    {
        if (isRunningQueued.Value)
            return request();

        lastRequest = RunAfter(lastRequest, request);
        return lastRequest;
    }

    private static async Task RunAfter(Task previous, Func<Task> request)
    {
        try
        {
            await previous;
        }
        catch (Exception)
        {
            // The previous request's caller has seen its failure; this one runs regardless.
        }

        isRunningQueued.Value = true;
        await request();
    }
}
