// Stand-in for iTween (the free tweening library): only ColorTo, which the game calls; it changes the colour of the
// target's renderers (and their children's) over time on the frame loop.
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
    private readonly List<Material> _materials = new List<Material>();
    private readonly List<Color> _from = new List<Color>();
    private Color _to;
    private float _time;
    private float _elapsed;

    /// <summary>
    /// Changes the material colour of every renderer on target and its children to color in time seconds, linearly.
    /// A new ColorTo on the same object replaces the running one.
    /// </summary>
    public static void ColorTo(GameObject target, Color color, float time)
    {
        foreach (iTween running in target.GetComponents<iTween>())
            Destroy(running);
        iTween tween = target.AddComponent<iTween>();
        tween._to = color;
        tween._time = time;
        foreach (Renderer renderer in target.GetComponentsInChildren<Renderer>(true))
        {
            Material material = renderer.material;
            if (material == null)
                continue;
            tween._materials.Add(material);
            tween._from.Add(material.color);
        }
    }

    private void Update()
    {
        _elapsed += Time.deltaTime;
        float t = _time > 0f ? Mathf.Clamp01(_elapsed / _time) : 1f;
        for (int i = 0; i < _materials.Count; i++)
        {
            Color from = _from[i];
            _materials[i].color = new Color(Mathf.Lerp(from.r, _to.r, t), Mathf.Lerp(from.g, _to.g, t), Mathf.Lerp(from.b, _to.b, t), Mathf.Lerp(from.a, _to.a, t));
        }
        if (t >= 1f)
            Destroy(this);
    }
}
