/*
 * Component with empty Start and Update; it adds no behaviour.
 */
using UnityEngine;

public class Ground : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
    }
}
