/// <summary>
/// The shop's tabs: the value is the tab index (ShopWnd shows tab_pic{value}, button btn_tab{value}).
/// Read by name from the map object's "store.category". Last marks an object with no tab.
/// </summary>
public enum ShopCategory
{
    Factories = 0,
    Decorations = 1,
    Last
}
