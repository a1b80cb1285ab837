using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Starts the talk with the desktop service: the JSON-RPC node, the websocket and the first fetch of the
/// workspaces, then hands on to the loading of the saved windows.
/// </summary>
public class InitHttp : MonoBehaviour
{
    public AppInstallationStates appInstallationStates = AppInstallationStates.Downloading;
    /// <summary>
    /// Null until the service has answered; scripts check it before saving anything.
    /// </summary>
    public List<Workspace> workspaces;
    public HttpRequestNode httpRequestNode;
    public WebSocketClient _webSocketClient;
    private GameManager gameManager;

    private async void Start()
    {
        gameManager = GetComponent<GameManager>();
        _webSocketClient = GetComponent<WebSocketClient>();
        var config = Configuration.Instance.GetConfig();
        httpRequestNode = new HttpRequestNode(config.AppstoreApiUrl);
        gameManager.splashScreenController.HandleOnAppInstallationStatesChanged(appInstallationStates);

        // Returns once the websocket is open; it keeps retrying while the service is down.
        await _webSocketClient.ConnectAsync(config.WebSocketServerAddress);
        await TelemetryHelper.GetAllWorkspace(ExecuteGetAllWorkspaceAsync, false);

        var mainWorkspace = workspaces[0];
        gameManager.instantiateWindowController.mainWorkspace.workspaceId = mainWorkspace.Id;

        var containerAppsController = FindFirstObjectByType<ContainerAppsController>();
        foreach (var app in mainWorkspace.Apps)
        {
            containerAppsController.SetButtons(app.Key, app.Value.Name, app.Value.Url);
        }

        gameManager.persistencyManager.loadWindowController.LoadWorkspacesWithApps();
    }

    public async Task ExecuteGetAllWorkspaceAsync(Activity activity)
    {
        JsonRpcResponse response = await httpRequestNode.SendJsonRpcRequestAsync("app_get_workspaces", new { });
        workspaces = response.Result.Data.Deserialize<List<Workspace>>();
        activity?.SetTag("workspace.count", workspaces.Count);
    }
}
