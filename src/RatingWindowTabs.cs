/*
 * Tab that shows either its enabled or its disabled look. Once SetActiveTab(false) is called,
 * setting Visible hides the whole tab instead.
 */
using UnityEngine;

public class RatingWindowTabs : MonoBehaviour
{
    [SerializeField]
    private GameObject _disableTab;
    [SerializeField]
    private GameObject _enableTab;

    private bool _activeTab = true;
	void Start ()
    {
       
	}

    public void SetActiveTab(bool active)
    {
        _activeTab = active;
        if (active)
        {
            // Re-enables the tab object that an earlier inactive state may have hidden.
            gameObject.SetActive(true);
        }
        Visible = active;
    }

    public bool Visible
    {
        set {
            
            if (_activeTab)
            {
                _disableTab.SetActive(!value);
                _enableTab.SetActive(value);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
