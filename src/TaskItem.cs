using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One task of the selected order on the order board: the resource's icon, what the player has
/// against what the order asks for, and a mark once there is enough. Hidden when given no task.
/// </summary>
internal class TaskItem : ExtMonoBeh
{
    private Image _icon;
    private Text _count;
    private Transform _complete;
    private DbRes _task;

    private void Awake()
    {
        _icon = Helper.GetChild<Image>(gameObject, "icon");
        _count = Helper.GetChild<Text>(gameObject, "txt_count");
        _complete = Helper.GetChild<Transform>(gameObject, "complete");
    }

    public void Setup(DbRes task)
    {
        _task = task;
        Visible = task != null;
        if (task == null)
        {
            return;
        }

        _icon.sprite = ResStorage.GetSprite(task.Cfg.Graphics.Icon);
        Refresh();
    }

    private void Update()
    {
        // The player's stock changes while the board is open (bought through NotEnoughWnd).
        if (_task != null)
        {
            Refresh();
        }
    }

    private void Refresh()
    {
        int have = DataStorage.User.GetRes(_task.Id).Val;
        _count.text = have + "/" + _task.Val;
        _complete.gameObject.SetActive(have >= _task.Val);
    }
}
