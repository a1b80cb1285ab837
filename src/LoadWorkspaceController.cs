/*
 * Saves and restores workspace settings: input sensitivity and axis inversion from the sensitivity
 * controller, plus the skybox's ground, horizon and sky colors. UpdateWorkspaceWindows builds a
 * one-element settings array, adds the tutorial window's props and sends it as an
 * app_update_workspace JSON-RPC request. LoadWorkspaceSettings reads the same shape back into the
 * sensitivity controller, skybox and theme UI; when the workspace has no settings it queues an
 * update with true instead. Both work only on the first entry of InitHttp.workspaces and log
 * errors rather than rethrow them.
 */
using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using JsonSerializer = System.Text.Json.JsonSerializer;


public class LoadWorkspaceController : MonoBehaviour
{
    private PersistencyManager persistencyManager;
    private InitHttp initHttp;

    public void Start()
    {
        persistencyManager = this.GetComponent<PersistencyManager>();
        initHttp = FindFirstObjectByType<InitHttp>();
    }

    public async Task UpdateWorkspaceWindows(bool isDefaultSettings = false)
    {
        try
        {
            // Only the first workspace is saved; an empty list throws and is logged below.
            var currentWorkspace = initHttp.workspaces[0];

            var sensitivity = persistencyManager.gameManager.homebarController.sensitivityController.sensitivity;
            var invertXYZ = persistencyManager.gameManager.homebarController.sensitivityController.invertXYZ;
            // Colors are written as "#RRGGBB" without alpha, the form LoadWorkspaceSettings parses
            // back with TryParseHtmlString.
            var ground = "#" + ColorUtility.ToHtmlStringRGB(RenderSettings.skybox.GetColor("_GroundColor"));
            var horizon = "#" + ColorUtility.ToHtmlStringRGB(RenderSettings.skybox.GetColor("_HorizonColor"));
            var sky = "#" + ColorUtility.ToHtmlStringRGB(RenderSettings.skybox.GetColor("_SkyColor"));

            var settings = new[]
            {
                new
                {
                    invert_xyz = new[] { invertXYZ.Item1, invertXYZ.Item2, invertXYZ.Item3 },
                    sensitivity = new[] { sensitivity.Item1, sensitivity.Item2, sensitivity.Item3 },
                    ground = ground,
                    horizon = horizon,
                    sky = sky,
                }
            };

            // Defaults reset only sensitivity (50 on each axis) and inversion and keep the current
            // skybox colors. The replacement must keep the same property names and types so both
            // arrays share one anonymous type.
            if (isDefaultSettings)
            {
                settings = new[]
                {
                    new
                    {
                        invert_xyz = new[] { false, false, false },
                        sensitivity = new[] { 50f, 50f, 50f },
                        ground = ground,
                        horizon = horizon,
                        sky = sky,
                    }
                };
            }

            // The loaded tutorial window is preferred; the initial one is used only when none was
            // loaded.
            var window = persistencyManager.gameManager.instantiateWindowController.loadedTutorialWindow != null
                ? persistencyManager.gameManager.instantiateWindowController.loadedTutorialWindow
                : persistencyManager.gameManager.instantiateWindowController.tutorialWindow;

            var windows = persistencyManager.saveWindowController.UpdateProps(window, currentWorkspace, initHttp.workspaces[0].Id);

            var updateWorkspacePayload = new UpdateWorkspacePayload
            {
                Workspace = new UpdateWorkspace()
                {
                    Id = currentWorkspace.Id,
                    Name = currentWorkspace.Name,
                    Settings = settings,
                    Windows = windows,
                }
            };

            await initHttp.httpRequestNode.SendJsonRpcRequestAsync("app_update_workspace", updateWorkspacePayload);
            
            Debug.Log("app_update_workspace: " + JsonSerializer.Serialize(updateWorkspacePayload));
        }
        catch (Exception e)
        {
            Debug.LogError($"UpdateWorkspaceWindows: {e.Message}");
        }
    }

    /// <summary>
    /// Applies the stored settings of the first workspace or, when there are none, queues a
    /// workspace update with true through QueueHttpController.
    /// </summary>
    public async Task LoadWorkspaceSettings()
    {
        try
        {
            var currentWorkspace = initHttp.workspaces[0];
            
            // Check if there are any settings
            if (currentWorkspace.Settings.HasValue)
            {
                // Default all three primitive colors to white
                Color ground = Color.white;
                Color horizon = Color.white;
                Color sky = Color.white;
                var settingsJson = currentWorkspace.Settings.Value;

                // Settings that are present but not an array change nothing and queue no update.
                if (settingsJson.ValueKind == JsonValueKind.Array)
                {
                    var sensitivityController = persistencyManager.gameManager.homebarController.sensitivityController;
                    
                    // Every element needs all five properties; a missing one throws and skips the
                    // theme. With several elements the last one's sensitivity wins, and colors
                    // keep the last valid value.
                    foreach (var setting in settingsJson.EnumerateArray())
                    {
                        var invertXYZ = setting.GetProperty("invert_xyz");
                        var sensitivity = setting.GetProperty("sensitivity");
                        var groundStr = setting.GetProperty("ground");
                        var horizonStr = setting.GetProperty("horizon");
                        var skyStr = setting.GetProperty("sky");

                        // An unparseable color keeps the previous value, white or an earlier
                        // element's.
                        if (ColorUtility.TryParseHtmlString(groundStr.GetString(), out Color validGround))
                        {
                            ground = validGround;
                        }

                        if (ColorUtility.TryParseHtmlString(horizonStr.GetString(), out Color validHorizon))
                        {
                            horizon = validHorizon;
                        }

                        if (ColorUtility.TryParseHtmlString(skyStr.GetString(), out Color validSky))
                        {
                            sky = validSky;
                        }

                        Tuple<bool, bool, bool> invXYZ = new(invertXYZ[0].GetBoolean(), invertXYZ[1].GetBoolean(), invertXYZ[2].GetBoolean());
                        Tuple<float, float, float> sens = new(sensitivity[0].GetSingle(), sensitivity[1].GetSingle(), sensitivity[2].GetSingle());

                        sensitivityController.sensitivity = sens;
                        sensitivityController.invertXYZ = invXYZ;
                        sensitivityController.SetUiLoadedValues();
                    }

                    // Colors are applied once, after all elements have been read.
                    SetThemeEnvironment(ground, horizon, sky);
                }
            }
            else
            {
                await persistencyManager.queueHttpController.QueueUpdateWorkspace(true);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"LoadWorkspaceSettings: {e.Message}");
        }
    }

    /// <summary>
    /// Writes to the shared skybox material, then passes index 0 ground, 1 horizon and 2 sky to the
    /// theme UI, so its pickers and buttons need at least three entries in that order.
    /// </summary>
    private void SetThemeEnvironment(Color groundColor, Color horizonColor, Color skyColor)
    {
        Debug.Log($"SetThemeEnvironment: {groundColor}, {horizonColor}, {skyColor}");
        RenderSettings.skybox.SetColor("_GroundColor", groundColor);
        RenderSettings.skybox.SetColor("_HorizonColor", horizonColor);
        RenderSettings.skybox.SetColor("_SkyColor", skyColor);

        var colors = new Color[] { groundColor, horizonColor, skyColor };

        for (var i = 0; i < 3; i++) SetThemeUi(i, colors[i]);
    }

    private void SetThemeUi(int index, Color color)
    {
        Debug.Log($"SetThemeUi: {index}, {color}");

        var obj = persistencyManager.gameManager.homebarController.themesController;
        // Only the picker's starting color is set here.
        obj.colorPicker[index].GetComponent<FlexibleColorPicker>().startingColor = color;
        obj.buttons[index].GetComponent<CategoryThemeController>().colorContainer.color = color;
    }
}
