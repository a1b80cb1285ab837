/// <summary>
/// A broadcast to the portfolio page over the websocket; names are as they go on the wire.
/// </summary>
public class UpdatePortfolioState
{
    public string jsonrpc { get; set; }
    public string method { get; set; }
    public string id { get; set; }
    public Params @params { get; set; }
}
