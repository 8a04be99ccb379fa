/*
 * Turns an outline on a SpriteRenderer on or off by switching between its normal material and a
 * glow material loaded from Resources. It also writes the outline width and colour through a
 * MaterialPropertyBlock. Initialize records the width, colour and normal material, and Selected
 * switches materials. ExecuteInEditMode makes OnEnable and OnDisable apply the property values in
 * the editor too.
 */
using UnityEngine;

//script is executed in edit mode
[ExecuteInEditMode]
public class SpriteOutline : MonoBehaviour
{
    public Material currentMaterial;
    public Material outlineMaterial;
    public float outlineVal = 6f;
    public Color color = Color.white;

    private SpriteRenderer _spriteRenderer;
    private bool _selected;

    public void Initialize(Material mat, float v, Color c)
    {
        this.outlineVal = v;
        this.color = c;

        // currentMaterial is stored, and its texture copied onto the glow material, only when the
        // glow material loads.
        outlineMaterial = Resources.Load("shaders/Outline/glow") as Material;
        //also check if the outline material was successfully loaded
        if (outlineMaterial != null)
        {
            currentMaterial = mat;
            outlineMaterial.mainTexture = currentMaterial.mainTexture;
        }
        else
        {
            Debug.Log("Outline material not loaded");
        }


        _selected = false;
    }
    
    void OnEnable()
    {
        //get an instance of the sprite renderer component
        _spriteRenderer = GetComponent<SpriteRenderer>();

        //update the outline display properties
        UpdateOutline(true);
    }

    //disable the outline
    void OnDisable()
    {
        UpdateOutline(false);
    }

    void Update()
    {
    }

    void UpdateOutline(bool outline)
    {
        // Reads the renderer's current block first, so other per-renderer properties survive the
        // write.
        MaterialPropertyBlock mpb = new MaterialPropertyBlock();
        _spriteRenderer.GetPropertyBlock(mpb);
        // Off writes 1 rather than 0 to _Outline.
        mpb.SetFloat("_Outline", outline ? outlineVal : 1f);
        mpb.SetColor("_OutlineColor", color);
        _spriteRenderer.SetPropertyBlock(mpb);
    }

    public void Selected(bool isOutlined)
    {
        if (isOutlined)
        {
            GetComponent<SpriteRenderer>().material = outlineMaterial;
            UpdateOutline(true);
        }
        else
        {
            GetComponent<SpriteRenderer>().material = currentMaterial;
            UpdateOutline(false);
        }
    }
}
