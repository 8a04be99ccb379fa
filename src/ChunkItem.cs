/*
 * Shows one requirement and returns whether the user meets it. Init sends "xp" to a level check
 * and every other id to a check of the owned resource amount. Each check turns on either the
 * complete or the not-complete background.
 */
using UnityEngine;
using UnityEngine.UI;
using utils;
using Spine.Unity;


public class ChunkItem : MonoBehaviour
{
	public GameObject Normal;
	public GameObject Level;

	public Text LevelText;
	public GameObject LevelFonComplete;
	public GameObject LevelFonNotComplete;
	public Image ImageIcon;

	public Text NormalTextComplete;
	public Text NormalTextNotComplete;

	public GameObject NormalFonComplete;
	public GameObject NormalFonNotComplete;

	void Start () {
	}
	
	void Update () {
	
	}

	/// <summary>
	/// The user's level is compared with count. The icon still comes from the resource entry for
	/// idValue.
	/// </summary>
	public bool InitLevel(string idValue, int count)
	{
		Level.SetActive (true);
		ImageIcon.sprite = ResStorage.GetSprite (DataStorage.Resources [idValue].Graphics.Icon);
		LevelText.text = string.Empty + count;

		Debug.Log("id := " + idValue + " count := " + count + " val := " + DataStorage.User.Level);

		if (DataStorage.User.Level >= count) {
			LevelFonComplete.SetActive(true);
		}
		else {
			LevelFonNotComplete.SetActive(true);
		}

		return DataStorage.User.Level >= count;
	}

	/// <summary>
	/// With 3 owned and count 5, this writes "3/5" on the not-complete text and background and
	/// returns false.
	/// </summary>
	public bool InitNormal(string idValue, int count)
	{
		Normal.SetActive (true);
		ImageIcon.sprite = ResStorage.GetSprite (DataStorage.Resources[idValue].Graphics.Icon);
		int val = DataStorage.User.GetRes (idValue).Val;
		Debug.Log("id := " + idValue + " count := " + count + " val := " + val);
		
		if (val >= count) 
		{
			NormalTextComplete.text = val + "/" + count;
			NormalFonComplete.SetActive(true);
		}
		else {
			NormalTextNotComplete.text = val + "/" + count;
			NormalFonNotComplete.SetActive(true);
		}
		
		return val >= count;
	}

	public bool Init(string idValue, int count)
	{
		// Only the exact id "xp" is treated as a level requirement.
		if (idValue == "xp") {
			return InitLevel(idValue, count);
		}		
		else {
			return InitNormal(idValue, count);
		}
	}
}
