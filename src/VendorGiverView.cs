/// <summary>
/// Selectable that runs the base click handling and then asks the VendorGiver on the same
/// GameObject to open the shop.
/// </summary>
public class VendorGiverView : FarmSelectable
{
    private VendorGiver _questGiver;
    
    protected override void OnAwake()
    {
        _questGiver = GetComponent<VendorGiver>();
    }

    public override void OnClick()
    {
        base.OnClick();
        _questGiver.OnClickVendor();
    }
}
