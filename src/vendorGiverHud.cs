using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// HUD over the vendor: finds the "info" child image, wires its drag-and-drop button click to open
/// the shop, and reaches the vendor through the parent transform.
/// </summary>
public class vendorGiverHud : ExtMonoBeh
{
    private Image _shopImage;
    private Transform _root;
    
    void Awake()
    {
        this.GetChild("info", out _shopImage);
        if (_shopImage.gameObject.GetComponent<BtnComponentForDragAndDrop>() != null)
        {
            _shopImage.gameObject.GetComponent<BtnComponentForDragAndDrop>().OnClickAction = OnClick;
        }

        // The parent is cached here and must carry a VendorGiver, otherwise OnClick fails with a
        // null reference.
        _root = transform.parent;
    }

    public void OnClick()
    {
        _root.gameObject.GetComponent<VendorGiver>().OnClickVendor();
    }
}
