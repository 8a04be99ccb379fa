using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// One order on the order board: the customer's icon, a highlight while selected, and while the
/// order waits (Timer set: on cooldown or shipped) the time left. A tap selects it; "btn_change"
/// on the selected, open order drops it for a new one after the cooldown. Empty without an order.
/// </summary>
internal class OrderItem : ExtMonoBeh
{
    private Image _icon;
    private Transform _select;
    private Transform _timer;
    private Text _time;
    private Button _change;

    public UnityAction<OrderItem> OnChange;
    public UnityAction<OrderItem> OnSelect;

    public UserOrder Order { get; private set; }

    /// <summary>
    /// Set by the board for a selected order on a timer, so it shows the order again once the timer
    /// ends.
    /// </summary>
    public bool OrderInTimerAndSelected { get; set; }

    private void Awake()
    {
        _icon = Helper.GetChild<Image>(gameObject, "icon");
        _select = Helper.GetChild<Transform>(gameObject, "select");
        _timer = Helper.GetChild<Transform>(gameObject, "timer");
        _time = Helper.GetChild<Text>(gameObject, "txt_time");
        _change = Helper.GetChild<Button>(gameObject, "btn_change");
        _change.onClick.AddListener(OnClickChange);
        GetComponent<Button>().onClick.AddListener(OnClickSelect);
    }

    public void Setup(UserOrder order, bool selected)
    {
        Order = order;
        _select.gameObject.SetActive(selected);
        _icon.enabled = order != null;
        _icon.sprite = order != null ? ResStorage.GetSprite(order.Customer.Icon) : null;
        _timer.gameObject.SetActive(order != null && order.Timer > 0);
        _change.gameObject.SetActive(selected && order != null && order.Timer == 0);
        UpdateTime();
    }

    private void Update()
    {
        UpdateTime();
    }

    private void UpdateTime()
    {
        if (Order != null && Order.Timer > 0)
        {
            _time.text = Helper.GetReadableDeltaTime(Order.Timer - Helper.TimeStamp, 2);
        }
    }

    private void OnClickSelect()
    {
        if (Order != null && OnSelect != null)
        {
            OnSelect(this);
        }
    }

    private void OnClickChange()
    {
        if (Order != null && Order.Timer == 0 && OnChange != null)
        {
            OnChange(this);
        }
    }
}
