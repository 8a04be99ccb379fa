/*
 * Routes events to listeners by string type through a persistent singleton that is created lazily
 * on first use. Add registers a listener under a type. SendEvent drops null entries and then calls
 * OnEvent on each remaining listener in registration order, passing the sender, the integer and
 * the tag. Clean removes all registrations.
 */
using System.Collections.Generic;
using UnityEngine;

class ExchangeManager : MonoBehaviour
{
	readonly Dictionary<string,List<IExchangeEventListener>> _listeners = new Dictionary<string, List<IExchangeEventListener>>();
 
	static ExchangeManager _instance = null;

	public static ExchangeManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameObject("ExchangeManager").AddComponent<ExchangeManager>();
				DontDestroyOnLoad(_instance.gameObject);
			}
			return _instance;
		}
	}
	
	public static void Add(string type, IExchangeEventListener listener)
	{
		if (!Instance._listeners.ContainsKey(type))
		{
			Instance._listeners.Add(type, new List<IExchangeEventListener>());
		}
		Instance._listeners[type].Add(listener);
	}

	public static void Remove(string type, IExchangeEventListener listener)
	{
		// Throws KeyNotFoundException when nothing was ever added under this type.
		Instance._listeners[type].Remove(listener);
	}
	
	public static void  SendEvent(Object sender, string type, int param = 0, string tag = "")
	{
		if (Instance._listeners.ContainsKey(type))
		{
			var list = Instance._listeners[type];
			list.RemoveAll(x => x == null);
			// Count is read on each pass, so a listener added to this type during dispatch is also
			// called in the same send.
			for(int i = 0; i < list.Count; i++)
			{
				list[i].OnEvent(sender, param, tag);
			}
		}
	}

	public static void  Clean()
	{
		Instance._listeners.Clear();
	}
}
