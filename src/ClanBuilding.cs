using theGame;
using UnityEngine;

/// <summary>
/// Map object for the clan building, registered on Start rather than Awake.
/// </summary>
public class ClanBuilding : MapObjView
{
    // Use this for initialization
    void Start()
    {
        gameObject.AddComponent<ThingViewLink>().View = this;
        AddFunc(MapObjType.ClanBuilding);
    }

    // Update is called once per frame
    void Update()
    {
    }
}
