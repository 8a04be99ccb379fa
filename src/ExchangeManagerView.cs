/*
 * Keeps one GameObject per string key in a persistent, lazily created singleton. Add keeps the
 * first object stored under a key unless that object has since been destroyed. Get returns null
 * for unknown keys.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ExchangeManagerView : MonoBehaviour
{
	readonly Dictionary<string,GameObject> _listeners = new Dictionary<string, GameObject>();
 
	static ExchangeManagerView _instance ;

	public static ExchangeManagerView Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameObject("ExchangeManagerView").AddComponent<ExchangeManagerView>() ;
				DontDestroyOnLoad(_instance.gameObject);
			}
			return _instance;
		}
	}
	
	public static void Add(string type, GameObject go)
	{
		if (!Instance._listeners.ContainsKey(type))
		{
			Instance._listeners.Add(type, go);
		}
		//если объект задестроен, то перезаписать ссылку на новый 
		else if (Instance._listeners[type] == null)
		{
			// Remove deletes by key only, so the recursive Add then takes the first branch and
			// stores the new object.
			Remove(type, go);
			Add(type,go);
		}
		
	}
	public static GameObject Get(string type)
	{
		return Instance._listeners.ContainsKey(type)? Instance._listeners[type] : null;
	}

	/// <summary>
	/// The go argument is ignored, and removing a missing key does nothing.
	/// </summary>
	public static void Remove(string type, GameObject go)
	{
		Instance._listeners.Remove(type);
	}
	
	
	public static void  Clean()
	{
		Instance._listeners.Clear();
	}
}
