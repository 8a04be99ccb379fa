using UnityEngine;

namespace theGame
{
  /// <summary>
  /// Common base for game services. Subclasses override Init and call base.Init first.
  /// </summary>
  public class TheGameComponent : MonoBehaviour
  {
    public TheGameComponent()
    {
    }

    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }

    public virtual void Init()
    {
    }
  }
}
