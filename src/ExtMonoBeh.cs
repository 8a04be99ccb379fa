/*
 * A base component that ties visibility to the object's active state, clones its own game object,
 * and finds child components by object name.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

using Object = UnityEngine.Object;
using Text = UnityEngine.UI.Text;

public class ExtMonoBeh : MonoBehaviour
{
	public virtual bool Visible
	{
		get { return gameObject.activeSelf; }
		set { gameObject.SetActive(value); }
	}
	public GameObject Clone()
	{
		// The object is made active during the clone and then returned to its previous state.
		var cache = Visible;
		if(!Visible)
			Visible = true;
		var res = Helper.Clone(gameObject);
		Visible = cache;
		return res;
	}

	public T Clone<T> () where T:Component
	{
		// Returns null without cloning when this object lacks a T component.
		if (  GetComponent<T>() != null)
		{
			var go = Clone();
			return go.GetComponent<T>();
		}
		return null;
	}

	public T GetChild<T>(string childName) where T: Component
	{
		// Searches this object and its active children, and returns the first component whose
		// object has the given name, or null.
		var child = gameObject.GetComponentsInChildren<T>().FirstOrDefault(x => x.name == childName);
		return child;
	}

	public void GetChild<T>(string childName, out T res) where T : Component
	{
		var child = gameObject.GetComponentsInChildren<T>().FirstOrDefault(x => x.name == childName);
		res = child;
	}
}
