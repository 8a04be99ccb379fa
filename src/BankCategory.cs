/// <summary>
/// The bank's tabs: the value is the tab index (BankWnd shows tab_pic{value}, button btn_tab{value}).
/// Real is bought with real money (diamonds), Pack holds the special offers.
/// </summary>
public enum BankCategory
{
    Real = 0,
    Gold = 1,
    Vip = 2,
    Pack = 3
}
