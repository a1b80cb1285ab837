using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;

/// <summary>
/// Renders the portal camera into a texture shown on the portal plane.
/// </summary>
public class PortalTextureSetup : MonoBehaviour
{
    PortalEntity portalEntity;

    private Camera portalCamera;
    private MeshRenderer rendererPlane;

    void Awake()
    {
        portalEntity = GetComponent<PortalEntity>();
        portalCamera = portalEntity.portalCamera.GetComponent<Camera>();
        rendererPlane = portalEntity.portalRenderer.GetComponent<MeshRenderer>();
    }

    private void Start()
    {

        // Frees the old texture's GPU memory before it is replaced.
        if (portalCamera.targetTexture != null)
        {
            portalCamera.targetTexture.Release();
        }

        // Instantiate the render texture based on the main display's resolution
        portalCamera.targetTexture = new RenderTexture(Display.main.systemWidth, Display.main.systemHeight, 24);

        // Assign the render texture to the portal plane material
        rendererPlane.materials[0].mainTexture = portalCamera.targetTexture;
    }

    private void OnDestroy()
    {
        // The texture goes with the portal.
        if (portalCamera.targetTexture != null)
        {
            portalCamera.targetTexture.Release();
            Destroy(portalCamera.targetTexture);
        }
    }
}
