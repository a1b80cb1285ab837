/*
 * On click, opens a window for the app this button stands for in the current workspace, with a new
 * GUID, then records the launch with analytics. Awake finds the hub by its GameManager tag and
 * hooks OpenApp to the Button on the same object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A home bar button that opens its app; ContainerAppsController fills in the app it stands for.
/// </summary>
public class ButtonAppsEntity : MonoBehaviour
{
    public string appId;
    public string appName;
    public string url;
    private GameManager gameManager;

    private void Awake()
    {
        gameManager = GameObject.FindWithTag("GameManager").GetComponent<GameManager>();
        GetComponent<Button>().onClick.AddListener(OpenApp);
    }

    public void OpenApp()
    {
        var workspaceId = gameManager.workspaceController.currentWorkspace.workspaceId;
        // Contains is case-sensitive, so an appName of 'Web Browser' opens a browser window while
        // 'browser' opens an app window.
        if (appName.Contains("Browser"))
        {
            gameManager.instantiateWindowController.InstantiateBrowser(workspaceId, Guid.NewGuid().ToString(), appId, "", appName, url);
        }
        else
        {
            gameManager.instantiateWindowController.InstantiateApp(workspaceId, Guid.NewGuid().ToString(), appId, "", appName, url);
        }

        gameManager.analyticsManager.TrackAppLaunched(appId, appName);
    }
}
