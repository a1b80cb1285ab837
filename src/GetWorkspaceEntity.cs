/*
 * Linear lookups by id. GetWorkspace returns the first Workspace whose Id matches, or null.
 * GetPrevCurWorkspace returns the first portal WorkspaceEntity whose workspaceId matches.
 */
using System.Collections.Generic;
using UnityEngine;

public static class GetWorkspaceEntity {
    public static Workspace GetWorkspace(string workspaceId, List<Workspace> workspaces)
    {
        foreach (var workspace in workspaces)
        {
            if (workspace.Id == workspaceId)
            {
                return workspace;
            }
        }

        return null;
    }
    public static WorkspaceEntity GetPrevCurWorkspace(string workspaceId, List<PortalEntity> portalEntities, WorkspaceEntity mainWorkspaceEntity)
    {
        foreach (var portalEntity in portalEntities)
        {   
            if (portalEntity.workspaceEntity.workspaceId == workspaceId)
            {
                return portalEntity.workspaceEntity;
            }
        }
        // An empty portal list or no match falls back to the supplied main entity.
        return mainWorkspaceEntity;
    }
}
