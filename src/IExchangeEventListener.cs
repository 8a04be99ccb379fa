using UnityEngine;

/// <summary>
/// Receives the events ExchangeManager sends to the listeners of a type.
/// </summary>
public interface IExchangeEventListener
{
    void OnEvent(Object sender, int eventParam, string eventTag);
}
