/// <summary>
/// Carries one CreateWorkspace as its Workspace property, the request's outer object.
/// </summary>
public class CreateWorkspacePayload
{
    public CreateWorkspace Workspace { get; set; }
}
