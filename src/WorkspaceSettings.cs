/// <summary>
/// The settings a new portal workspace starts with: none yet.
/// </summary>
public class WorkspaceSettings
{
}
