/*
 * Generic base that stores the instance in a static field on Awake and then calls OnAwake; a
 * persistent instance keeps the first one across scenes and destroys later duplicates.
 */
using UnityEngine;

public class Singleton<Instance> : MonoBehaviour where Instance : Singleton<Instance>
{
    public static Instance instance;
    public bool isPersistant;

    public virtual void OnAwake() { }

    public void Awake()
    {
        if (isPersistant) {
            if (!instance)
                instance = this as Instance;
            else
                DestroyObject(gameObject);
            DontDestroyOnLoad(gameObject);
        } else
            instance = this as Instance;

        OnAwake();
    }
}
