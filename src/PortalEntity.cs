/*
 * Bundles a portal's camera, renderer, enter and exit colliders, owning and previous workspaces
 * and a window for other components to read; Start caches the GameManager.
 */
using UnityEngine;

public class PortalEntity : MonoBehaviour
{
    public PortalCamera portalCamera;
    public MeshRenderer portalRenderer;
    public GameObject portalEnterCollider;
    public GameObject portalExitCollider;
    public WorkspaceEntity workspaceEntity;
    public WorkspaceEntity previousWorkspace;
    public WindowEntity windowEntity;
    GameManager gameManager;

    public void Start()
    {
        gameManager = FindFirstObjectByType<GameManager>();
    }
}
