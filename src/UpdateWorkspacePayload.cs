/// <summary>
/// Wraps one UpdateWorkspace as the request's single Workspace member.
/// </summary>
public class UpdateWorkspacePayload
{
    public UpdateWorkspace Workspace { get; set; }
}
