/// <summary>
/// A workspace sent in an update; settings and windows take any object.
/// </summary>
public class UpdateWorkspace
{
    public string Id { get; set; }
    public string Name { get; set; }
    public object Settings { get; set; }
    public object Windows { get; set; }
}
