/*
 * Registers the contest character as a map object, hands its renderer to the view, and adds it to
 * CharManager.
 */
using UnityEngine;

class ContestGiver : MapObjView
{
    void Awake()
    {
        gameObject.AddComponent<ThingViewLink>().View = this;
        AddFunc(MapObjType.Contest);
        GetComponent<ContestGiverView>().Setup(_renderer);
        CharManager.Add(this);
    }

    [SerializeField] GameObject _renderer;
}
