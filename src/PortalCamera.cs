/*
 * Keeps a portal's camera placed relative to a source camera, so the view through the portal
 * shifts as the viewer moves. FixedUpdate offsets this camera from its portal by the source
 * camera's distance to the other portal, minus the workspace's last camera position.
 * SetPortalParallax picks the source: the main camera when the portal's previous workspace is the
 * current one, otherwise another workspace portal's camera.
 */
using UnityEngine;

public class PortalCamera : MonoBehaviour
{
    public Transform playerCamera;
    public Transform portal;
    public Transform otherPortal;
    [SerializeField] private PortalEntity portalEntity;
    private GameManager gameManager;

    private Transform player;

    void Start()
    {
        gameManager = FindFirstObjectByType<GameManager>();
        player = GameObject.FindGameObjectWithTag("Player").transform;
    }
    private void FixedUpdate()
    {    
        // No source camera is set until SetPortalParallax assigns one, so until then nothing
        // moves.
        if(playerCamera == null)
           return;

        Vector3 offsetPosition = playerCamera.position - otherPortal.position - portalEntity.workspaceEntity.GetComponent<WorkspaceEntity>().lastCameraPosition;
        transform.position = portal.position + offsetPosition;
    }

    public void SetPortalParallax()
    {
        if(portalEntity.previousWorkspace.workspaceId == gameManager.workspaceController.currentWorkspace.workspaceId)
        {
            if(playerCamera != gameManager.cameraController.transform)
                playerCamera = gameManager.cameraController.transform;
        }
        else
        { 
            if(portalEntity.previousWorkspace.name != "MainWorkspace")
            {
                if(playerCamera != portalEntity.transform.parent.GetComponent<WorkspaceEntity>().portalEntity.portalCamera.transform)
                    playerCamera = portalEntity.transform.parent.GetComponent<WorkspaceEntity>().portalEntity.portalCamera.transform;
            }
        }
    }
}
