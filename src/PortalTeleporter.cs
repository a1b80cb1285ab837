/*
 * Moves the camera between workspaces when the player crosses a portal trigger. Trigger callbacks
 * track whether the object tagged "Player" is inside this collider. Each frame, once the player is
 * on the side opposite this transform's up axis, the camera teleports to `reciever` and the
 * workspace controller is told the workspace changed. The exit collider zooms out and stores a
 * camera offset in the portal's workspace entity; the enter collider later reads that offset to
 * place the camera when zooming back in. `Awake` caches the player, its CameraController and the
 * starting scale, and the other methods depend on these.
 */
using UnityEngine;

public class PortalTeleporter : MonoBehaviour
{
    public PortalEntity portalEntity;
    private Transform player;
    public Transform reciever;

    private bool playerIsOverlapping;

    private CameraController cameraController;
    private GameManager gameManager;
    /// <summary>
    /// Starting local scale taken in Awake; SetPortalScale restores it after the enter collider has
    /// been shrunk.
    /// </summary>
    private Vector3 defaultScale;

    private void Awake()
    {
        gameManager = FindFirstObjectByType<GameManager>();
        player = GameObject.FindGameObjectWithTag("Player").transform;
        cameraController = player.GetComponent<CameraController>();
        defaultScale = transform.localScale;
    }

    /// <summary>
    /// Acts only on the enter collider: true restores the default scale, false shrinks x and y to
    /// 0.1 and keeps the default z. The inequality checks avoid reassigning a scale that is already
    /// set.
    /// </summary>
    public void SetPortalScale(bool isZooming)
    {
        if (isZooming)
        {
            if (this.transform.localScale != defaultScale && this.gameObject == portalEntity.portalEnterCollider)
                this.transform.localScale = defaultScale;
        }
        else
        {
            if (this.transform.localScale != new Vector3(0.1f, 0.1f, defaultScale.z) && this.gameObject == portalEntity.portalEnterCollider)
                this.transform.localScale = new Vector3(0.1f, 0.1f, defaultScale.z);
        }
    }

    // Update is called once per frame
    private void Update()
    {
        SetTeleporter();
    }

    public void SetTeleporter()
    {
        if (playerIsOverlapping)
        {
            Vector3 portalToPlayer = player.position - this.transform.position;
            // A negative dot product means the player has passed to the back of the portal plane.
            // For example, up (0,1,0) and portalToPlayer (0,-0.5,0) give -0.5, which triggers the
            // teleport.
            if (Vector3.Dot(this.transform.up, portalToPlayer) < 0)
            {
                if (this.gameObject == portalEntity.portalExitCollider)
                {
                    // The offset is the last zoom times 100, so a lastZoom of 0.3 passes 30.
                    HandleZoomOut(cameraController.lastZoom * 100);
                }
                else if (this.gameObject == portalEntity.portalEnterCollider && transform.localScale == new Vector3(transform.localScale.x, 10f, transform.localScale.z))
                {
                    // The enter side teleports only while its local y scale is exactly 10. The x
                    // and z of the compared vector are taken from the scale itself, so only y is
                    // tested.
                    HandleZoomIn(portalToPlayer, cameraController.lastZoom * 100);
                }
                // Clearing the flag makes the teleport fire once per entry; OnTriggerEnter must
                // set it again.
                playerIsOverlapping = false;
            }
        }
    }

    private void HandleZoomOut(float zOffset)
    {
        // Saves the workspace position minus the camera target in x and y, with z fixed at -2.5.
        // HandleZoomIn subtracts this offset on the way back.
        portalEntity.workspaceEntity.lastCameraPosition = new Vector3(portalEntity.workspaceEntity.transform.position.x - cameraController.targetPosition.x, portalEntity.workspaceEntity.transform.position.y - cameraController.targetPosition.y, -2.5f);
        cameraController.TeleportTo(reciever.position, zOffset, false);
        gameManager.workspaceController.WorkspaceChanged(portalEntity.previousWorkspace, false);
    }

    private void HandleZoomIn(Vector3 portalToPlayer, float zOffset)
    {
        var workspaceEntity = portalEntity.workspaceEntity.GetComponent<WorkspaceEntity>();
        Vector3 cameraPosition = workspaceEntity.lastCameraPosition;

        // Ensure cameraPosition is a valid position
        if (float.IsNaN(cameraPosition.x) || float.IsNaN(cameraPosition.y))
        {
            // A NaN offset falls back to zero, which puts the camera at reciever plus the player's
            // offset.
            cameraPosition = Vector3.zero;
        }

        // For example, reciever (10,0,0), portalToPlayer (1,-1,0) and a stored offset (2,3,-2.5)
        // give (9,-4,0); the stored z is ignored.
        Vector3 newCameraPosition = reciever.position + portalToPlayer - new Vector3(cameraPosition.x, cameraPosition.y, 0);
        cameraController.TeleportTo(newCameraPosition, zOffset, true);
        gameManager.workspaceController.WorkspaceChanged(workspaceEntity, false);
    }

    // detect when the player is overlapping the trigger collider
    private void OnTriggerEnter(Collider collider)
    {
        if (collider.CompareTag("Player"))
        {
            playerIsOverlapping = true;
        }
    }

    private void OnTriggerStay(Collider other)
    {
        // Runs for any collider that stays inside, with no tag check, and restores the default
        // scale.
        SetPortalScale(true);
    }

    private void OnTriggerExit(Collider collider)
    {
        if (collider.CompareTag("Player"))
        {
            playerIsOverlapping = false;
        }
    }
}
