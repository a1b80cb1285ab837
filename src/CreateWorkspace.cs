/// <summary>
/// Name and settings of a workspace to create, wrapped by CreateWorkspacePayload.
/// </summary>
public class CreateWorkspace
{
    public string Name { get; set; }
    public WorkspaceSettings Settings { get; set; }
}
