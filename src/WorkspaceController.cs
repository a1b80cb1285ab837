using System.Collections.Generic;
using UnityEngine;

public class WorkspaceController : MonoBehaviour
{
    public WorkspaceEntity currentWorkspace;
    public List<WindowEntity> windowEntities;
    public List<PortalEntity> portalEntities;
    public int workspaceCount = 1;
    public GameManager gameManager;

    private void Start()
    {
        // GameManager must be on this object. It is assigned in Start, so WorkspaceChanged cannot
        // run before then.
        gameManager = GetComponent<GameManager>();
    }

    /// <summary>
    /// With isLoaded true, currentWorkspace stays as it is, but every portal in the main workspace
    /// still gets its parallax refreshed.
    /// </summary>
    public void WorkspaceChanged(WorkspaceEntity workspaceEntity, bool isLoaded = false)
    {
        if (!isLoaded)
            currentWorkspace = workspaceEntity;

        // Automatically Sets our Portal Parallax for everyone.
        // So that we have one on every workspace we enter.
        // No need to do this logic for the other workspaces cause we wont see them till we enter

        foreach (PortalEntity portalEntity in gameManager.instantiateWindowController.mainWorkspace.portalEntities)
        {
            portalEntity.portalCamera.SetPortalParallax();
        }
        Debug.Log($"Workspace changed to {workspaceEntity.workspaceId}");
    }

    public void SetPreviousWorkspace()
    {
        WorkspaceEntity workspaceEntity = gameManager.instantiateWindowController.mainWorkspace;

        foreach (PortalEntity nextPortal in workspaceEntity.portalEntities)
        {
            // The previous workspace comes from the workspace id stored on the portal's own
            // window.
            nextPortal.previousWorkspace = GetWorkspaceEntity.GetPrevCurWorkspace(nextPortal.windowEntity.windowSettings.workspaceId, workspaceEntity.portalEntities, workspaceEntity);
        }
    }

}
