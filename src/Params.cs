/// <summary>
/// The params of an UpdatePortfolioState broadcast: component, id and active flag.
/// </summary>
public class Params
{
    public string component { get; set; }
    public string id { get; set; }
    public bool active { get; set; }
}
