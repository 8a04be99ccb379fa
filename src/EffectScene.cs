using theGame;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Hosts the flying-icon effect. Each CreateImage overload looks up the target element by name in
/// ManagerGameElementsForEffect, clones the FlyGameElement prefab under this object and starts it
/// with a start point and a completion callback. The overloads differ in where the flight starts
/// and in which failures still call the callback.
/// </summary>
public class EffectScene : MonoBehaviour
{
    public static EffectScene Instance;
    public GameObject FlyGameElement;
    void Start()
    {
        // The first instance to start wins; any later one leaves Instance unchanged but stays
        // alive.
        if (Instance == null)
        {
            Instance = this;
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Both ends are looked up by name, and every failure path calls the action with null, so a
    /// caller's continuation runs even when no icon flies.
    /// </summary>
    public void CreateImage(string startImage, string endImage, UnityAction<GameObject> action)
    {

        GameElementInformation siGei = theGame.TheGame.GetComponent<ManagerGameElementsForEffect>().Get(startImage);
        GameElementInformation eiGei = theGame.TheGame.GetComponent<ManagerGameElementsForEffect>().Get(endImage);

        if (siGei == null)
        {
            Debug.Log("Not faund start image info := " + startImage);
            if (action != null)
            {
                action.Invoke(null);
            }
            return;
        }

        if (eiGei == null)
        {
            Debug.Log("Not faund end image info := " + endImage);
            if (action != null)
            {
                action.Invoke(null);
            }
            return;
        }


        GameObject go = Helper.Clone(FlyGameElement, gameObject.GetComponent<Transform>());
        if (go == null)
        {
            Debug.Log("Not create FlyGameElement");
            if (action != null)
            {
                action.Invoke(null);
            }

            return;
        }

        // Only the target named "storage" makes the icon play a sound when it lands.
        bool isStorage = endImage == "storage";
        go.GetComponent<FlyGameElement>().Setup(siGei, eiGei, action, isStorage);
    }

    /// <summary>
    /// Starts from an already resolved element and returns the clone, or null; a null start or an
    /// unknown target returns without calling the action, while a failed clone does call it with
    /// null.
    /// </summary>
    public GameObject CreateImage(GameElementInformation gei, string endImage, UnityAction<GameObject> action)
    {
        GameElementInformation eiGei = theGame.TheGame.GetComponent<ManagerGameElementsForEffect>().Get(endImage);

        if (gei == null)
        {
            return null;
        }

        if (eiGei == null)
        {
            Debug.Log("Not faund end image info := " + endImage);
            return null;
        }

        GameObject go = Helper.Clone(FlyGameElement, gameObject.GetComponent<Transform>());
        if (go == null)
        {
            Debug.Log("Not create FlyGameElement");
            if (action != null)
            {
                action.Invoke(null);
            }

            return null;
        }

        bool isStorage = endImage == "storage";
        go.GetComponent<FlyGameElement>().Setup(gei, eiGei, action, isStorage);
        return go.gameObject;
    }

    /// <summary>
    /// Starts from an explicit sprite, position and size rather than a registered element, so only
    /// the target needs to be registered.
    /// </summary>
    public GameObject CreateImage(Sprite spr, Vector3 pos, Vector2 size, string endImage, UnityAction<GameObject> action)
    {
        GameElementInformation eiGei = theGame.TheGame.GetComponent<ManagerGameElementsForEffect>().Get(endImage);
        if (eiGei == null)
        {
            Debug.Log("Not faund end image info := " + endImage);
            return null;
        }

        GameObject go = Helper.Clone(FlyGameElement, gameObject.GetComponent<Transform>());
        if (go == null)
        {
            Debug.Log("Not create FlyGameElement");
            if (action != null)
            {
                action.Invoke(null);
            }

            return null;
        }

        go.GetComponent<FlyGameElement>().Setup(spr, pos, size, eiGei, action);
        return go.gameObject;
    }
}
