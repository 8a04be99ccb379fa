/*
 * Play button handler that loads the "farm" scene.
 */
using UnityEngine;

public class MenuScreen : MonoBehaviour
{
    public void ButtonPlay()
    {
        LoadingManager.LoadScene("farm");
    }
}
