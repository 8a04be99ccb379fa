/*
 * Shows the achievement bubble child only while at least one of the user's achievements reports
 * IsComplete, checked again every frame.
 */
using System.Linq;
using UnityEngine;

internal class Achievs : FarmSelectable
{
    private GameObject _bubble;

    private void Awake()
    {
        _bubble = GetChild<Transform>("achiev").gameObject;
        _bubble.SetActive(false);
    }

    // Update is called once per frame
    private void Update()
    {
        _bubble.SetActive(!(DataStorage.User.Achievs.FirstOrDefault(x => x.IsComplete()) is null));
    }
}
