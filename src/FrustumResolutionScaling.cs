using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vuplex.WebView;

// 현재 view에 보여지는 창은 원본 해상도로 하고, 안보이는 창은 감소한 해상도로 제작함.
public class FrustumResolutionScaling : MonoBehaviour
{
    private GameManager gameManager;
    public float maxDistance = 60f; // 렌더링 거리 기준

    /// <summary>
    /// Fixed reduced size used for windows that are out of view.
    /// </summary>
    private static Vector2Int resolution = new Vector2Int(1280, 720);
    private bool isScaling;

    void Awake()
    {
        gameManager = GetComponent<GameManager>();
    }

    void Update()
    {
        // One walk at a time: the next starts when the previous one has finished.
        if (!isScaling)
        {
            isScaling = true;
            StartCoroutine(ResolutionScaling());
        }
    }

    public IEnumerator ResolutionScaling()
    {
        for (int i = 0; i < gameManager.workspaceController.currentWorkspace.windowEntities.Count; i++)
        {
            WindowEntity windowEntity = gameManager.workspaceController.currentWorkspace.windowEntities[i];
            
            // The tutorial window, inactive windows and uninitialised webviews are skipped.
            if (windowEntity != null
                && windowEntity.gameObject.activeInHierarchy
                && windowEntity.windowSettings.guid != "tutorialguid"
                && windowEntity.isWebviewInitialized)
            {
                // 창의 Screen 좌표 찾기 (UI Rect 사용, 창 사이즈가 변경될 때를 대비)
                RectTransform bodyPanel = windowEntity.bodyPanel.GetComponent<RectTransform>();

                // 창의 3차원 위치값 (카메라 기준의 상대적인 위치값으로 변경)
                Vector3 SceneWindow = gameManager.cameraController.mainCamera.transform.InverseTransformPoint(windowEntity.transform.position);

                // 원본 해상도 상태이면서 창이 화면 내에 있으면 원본 해상도 유지
                if (UIVisibilityUtility.IsVisibleToCamera(bodyPanel, gameManager.cameraController.mainCamera) && SceneWindow.z > 0 && SceneWindow.z < maxDistance)
                {
                    if (!windowEntity.isWebviewRendering)
                    {
                        SetWebviewRendering(windowEntity, true);
                    }
                }
                // 창이 화면 밖에 있으면 감소된 해상도 유지
                else
                {
                    if (windowEntity.isWebviewRendering)
                    {
                        SetWebviewRendering(windowEntity, false);
                    }
                }
                // Yields after each window that is checked, spreading the work over frames.
                yield return new WaitForSeconds(0.0f);
            }
        }
        isScaling = false;
    }

    public void SetWebviewRendering(WindowEntity instantiatedWindow, bool isEnabled = true)
    {
        if (!isEnabled)
        {
            instantiatedWindow.webviewController.webViewPrefab.WebView.Resize(resolution.x, resolution.y);
        }
        else
        {
            // 화면 전체를 점유하는 portfolio Window에서 렉 방지를 위해 scale값에 따라 해상도를 조절함.
            int multiply = instantiatedWindow.isPortfolio ? 3 : 1;
            int x = (int)(instantiatedWindow.windowSettings.contentResolution[0] * (instantiatedWindow.windowSettings.scale[0] / multiply));
            int y = (int)(instantiatedWindow.windowSettings.contentResolution[1] * (instantiatedWindow.windowSettings.scale[1] / multiply));
            instantiatedWindow.webviewController.webViewPrefab.WebView.Resize(x, y);
        }

        instantiatedWindow.isWebviewRendering = isEnabled;
        // The blur overlay is shown exactly when the reduced resolution is in use.
        instantiatedWindow.webviewController.blurOverlay.SetActive(!isEnabled);
    }

    private void FreezeWindow(WindowEntity instantiatedWindow)
    {
        instantiatedWindow.isWebviewRendering = false;

        instantiatedWindow.webviewController.webViewPrefab.WebView.Resize(resolution.x, resolution.y);
    }
}
