/*
 * Sets the Text or the InputField on its object to the localized string for Key. It checks every
 * frame and redoes this whenever Lang's current language changes.
 */
using utils;
using UnityEngine;
using UnityEngine.UI;

internal class Localized : MonoBehaviour
{
	public string Key;

	void Awake()
	{
		OnLangChanged();
	}
    

	/// <summary>
	/// The value -1 forces the first update once Lang exists.
	/// </summary>
	private int _curLang = -1;

	void Update()
	{
		if(Lang.Instance != null && _curLang != (int)Lang.Instance.CurLang)
			OnLangChanged();
	}

	void OnLangChanged()
	{
		if (Lang.Instance == null)
			return;
		_curLang = (int)Lang.Instance.CurLang;
		if (gameObject.GetComponent<Text>() != null)
			gameObject.GetComponent<Text>().text = Lang.Get(Key);
		else if (gameObject.GetComponent<InputField>() != null)
			gameObject.GetComponent<InputField>().text = Lang.Get(Key);
	}
}
