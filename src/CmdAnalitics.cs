using CmdNet;

/// <summary>
/// Sends one analytics batch, {"payload":[{"category":..., "data":...}, ...]}. A batch the server did not take
/// is kept in AnaliticStorage and sent again later. In the global namespace: LevelStats calls it without
/// `using CmdNet`.
/// </summary>
public class CmdAnalitics
{
    private readonly string _payload;

    /// <param name="payload">The whole batch, as TimeSendAnalytic builds it.</param>
    public CmdAnalitics(string payload)
    {
        _payload = payload;
    }

    /// <summary>A batch of one event of the category; data must already be JSON.</summary>
    public CmdAnalitics(AnaliticsCategory category, string data)
        : this("{\"payload\":[{\"category\":\"" + category + "\", \"data\":" + data + "}]}")
    {
    }

    public void DoIt()
    {
        string payload = _payload;
        Net.Send("POST", "/analytics", payload, true, false, null, errors => AnaliticStorage.Add(payload));
    }
}
