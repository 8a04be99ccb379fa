using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One reward line: icon, name and value text.
/// </summary>
public class PvpChestItemPartReward : MonoBehaviour
{
    public Image ImageIcon;
    public Text TextName;
    public Text TextVal;

	// Use this for initialization
	void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    public void Init(string icon, string name, string value)
    {
        // Icon is looked up by name in ResStorage; the texts are set as given.
        ImageIcon.sprite = ResStorage.GetSprite(icon);
        TextName.text = name;
        TextVal.text = value;
    }
}
