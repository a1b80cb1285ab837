/*
 * Holds one workspace's id, floor, last camera position, windows and portals.
 * SetPortalCollidersScale passes the zoom flag to the PortalTeleporter on each portal's enter
 * collider.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorkspaceEntity : MonoBehaviour
{
    public PortalEntity portalEntity;
    public string workspaceId;
    public Vector3 lastCameraPosition;
    public GameObject floor;
    public List<WindowEntity> windowEntities;
    public List<PortalEntity> portalEntities;
    GameManager gameManager;

    private void Awake()
    {
        gameManager = FindFirstObjectByType<GameManager>();
    }

    /// <summary>
    /// Sets the size based on the current zoom level of the portal
    /// </summary>
    public void SetPortalCollidersScale(bool isZooming)
    {
        // Any exception in the loop ends it, so the remaining portals are not rescaled and only a
        // warning is logged.
        try
        {
            foreach (PortalEntity portal in portalEntities)
            {

                portal.portalEnterCollider.GetComponent<PortalTeleporter>().SetPortalScale(isZooming);

            }
        }
        catch (System.Exception)
        {
            Debug.LogWarning("SetPortalCollidersScale: Cleaning up");
            return;
        }
    }

}
