/*
 * Turns a window's state into an "app_save_window" JSON-RPC call over the shared InitHttp
 * connection, always addressed to the first loaded workspace. SaveWindow first swaps an action
 * window for its parent portfolio, so that the parent's entry is the one rewritten. The tutorial
 * window is diverted to the workspace window update instead. GetProps builds the props object used
 * both for a single save and, through UpdateProps, for the tutorial entry in a workspace's window
 * list. Awake takes PersistencyManager from the same GameObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Stores a window the way LoadWindowController reads it back: an entry under its app in the first workspace.
/// </summary>
public class SaveWindowController : MonoBehaviour
{
    private const string TutorialGuid = "tutorialguid";
    private PersistencyManager persistencyManager;

    private void Awake()
    {
        persistencyManager = GetComponent<PersistencyManager>();
    }

    /// <summary>
    /// An action window is stored inside its parent's entry, and the tutorial window with the workspace itself.
    /// </summary>
    public async Task SaveWindow(WindowEntity windowEntity, bool saveTransform, bool isClosed)
    {
        try
        {
            if (windowEntity.isActionWindow)
            {
                windowEntity = windowEntity.parentPortfolio;
                // Closing an action window never stores its parent as closed (status 1).
                isClosed = false;
            }

            if (saveTransform)
            {
                windowEntity.SetWindowSettings(windowEntity, "", windowEntity.windowSettings.workspaceId, "", "", "", null, "", false);
            }

            // No "app_save_window" is sent for the tutorial window; the workspace windows are
            // updated in its place.
            if (windowEntity.windowSettings.guid == TutorialGuid)
            {
                await persistencyManager.loadWorkspaceController.UpdateWorkspaceWindows();
                return;
            }

            var initHttp = persistencyManager.gameManager.initHttp;
            // The request goes to workspaces[0] whatever the window's own workspaceId, which only
            // travels inside props; an empty workspace list throws here and the catch logs it.
            await initHttp.httpRequestNode.SendJsonRpcRequestAsync("app_save_window", new
            {
                workspace_id = initHttp.workspaces[0].Id,
                window = new
                {
                    id = windowEntity.windowSettings.guid,
                    props = GetProps(windowEntity, isClosed, windowEntity.windowSettings.workspaceId),
                },
            });
        }
        catch (Exception e)
        {
            // Failures are only logged, so the queued Task still completes normally and later
            // queued requests run.
            Debug.LogError($"SaveWindow: {e.Message}");
        }
    }

    /// <summary>
    /// The workspace's saved windows with the tutorial window's entry replaced by the window's current state.
    /// </summary>
    public List<object> UpdateProps(WindowEntity window, Workspace workspace, string workspaceId)
    {
        var windows = new List<object>();
        // Null or non-array Windows leaves only the tutorial entry.
        if (workspace.Windows is { ValueKind: JsonValueKind.Array } savedWindows)
        {
            // Other entries stay raw JsonElements; one without a string "id" makes GetProperty or
            // GetString throw.
            windows.AddRange(savedWindows.EnumerateArray()
                .Where(savedWindow => savedWindow.GetProperty("id").GetString() != TutorialGuid)
                .Cast<object>());
        }

        // The tutorial entry always goes last, saved open (status 0).
        windows.Add(new { id = TutorialGuid, props = GetProps(window, false, workspaceId) });
        return windows;
    }

    private static object GetProps(WindowEntity window, bool isClosed, string workspaceId)
    {
        var settings = window.windowSettings;
        // Null action windows are dropped, and the rest keep only name, ids, position, size and
        // url.
        return new
        {
            status = isClosed ? 1 : 0,
            appid = settings.appId,
            position = settings.position,
            portal_workspace_position = settings.portalWorkspacePosition,
            size = settings.scale,
            name = settings.title,
            url = settings.url,
            propertyid = settings.propertyId,
            window_type = window.windowType.ToString(),
            workspaceid = workspaceId,
            portal_workspace_id = settings.portalWorkspaceId,
            windows = window.actionWindows.Where(actionWindow => actionWindow != null).Select(actionWindow => new
            {
                props = new
                {
                    name = actionWindow.windowSettings.title,
                    propertyid = actionWindow.windowSettings.propertyId,
                    appid = actionWindow.windowSettings.appId,
                    position = actionWindow.windowSettings.position,
                    size = actionWindow.windowSettings.scale,
                    url = actionWindow.windowSettings.url,
                },
            }).ToArray(),
        };
    }
}
