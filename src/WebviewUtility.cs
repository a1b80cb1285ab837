using System;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Needs a GameManager on the same GameObject, since Awake looks it up there.
/// </summary>
public class WebviewUtility : MonoBehaviour
{
    /// <summary>
    /// Script Logic
    /// </summary>

     private GameManager gameManager = null;

     /// <summary>
    /// Unity Life-cycle
    /// </summary>

    private void Awake()
    {
       gameManager = GetComponent<GameManager>();       
    }

    /// <summary>
    /// Helpers
    /// </summary>
    /// <summary>
    /// Webview when rendered in the unity canvas blocks raycasts for unity colliders
    /// so this just disables the pointers on it when the portfolio window is rendered on it
    /// </summary>
    public void DisableAllWebviewInteractions()
    {
        // Portal windows are skipped, so their webviews keep pointer input.
        foreach (var windowEntity in gameManager.instantiateWindowController.mainWorkspace.windowEntities)
        {
            if (windowEntity.windowType != WindowType.Portal && windowEntity.webviewController != null)
                windowEntity.webviewController.SetWebviewActive(false);
        }
    }

    /// <summary>
    /// Sends one broadcast per action window in the current workspace, awaiting each send in turn.
    /// </summary>
    public async Task SetPortfolioActionWindowButton()
    {
        foreach (var windowEntity in gameManager.workspaceController.currentWorkspace.windowEntities)
        {
            if (windowEntity.isActionWindow) 
            {
                // The break means this waits at most one 250 ms delay, not until the webview is
                // ready.
                while (!windowEntity.parentPortfolio.isWebviewInitialized)
                {
                    await Task.Delay(250);
                    // If the parent portfolio is still not initialized after the delay, this
                    // window is skipped without sending.
                    break;
                }
                // tell the inner portfolio component to change the action highlighted
                if (windowEntity.parentPortfolio.isWebviewInitialized)
                {
                    // on click of the title run the highlight action in the portfolio ui
                    var component = windowEntity.windowSettings.title.Replace(" ", "_").ToLower();
        
                    // Create an instance of UpdatePortfolioState
                    UpdatePortfolioState updateState = new UpdatePortfolioState
                    {
                        jsonrpc = "2.0",
                        method = "broadcast",
                        id = Guid.NewGuid().ToString(),
                        @params = new Params
                        {
                            component = component,
                            id = windowEntity.windowSettings.propertyId,
                            active = true
                        }
                    };

                    // The payload is serialized twice, once for the log and once for the send, and
                    // each call makes a new Guid id only once because the object is built
                    // beforehand.
                    Debug.Log("Sending portfolio action window button: " + JsonSerializer.Serialize(updateState));
                    
                    await windowEntity.gameManager.initHttp._webSocketClient.SendMessageAsync(JsonSerializer.Serialize(updateState));
                }
            }
        }
    }

}
