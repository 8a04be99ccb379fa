using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A screen or window that ScreenManager shows by name. OnStart runs once before the first show; the screen's
/// buttons report to OnBtnClick with their name and ClickAction; a ClickAction's action is a SwitchScreen
/// argument ("shop", "_back_" ...). Nodes are named parts of the screen that it shows and hides.
/// </summary>
public class GuiScreen : ExtMonoBeh
{
    /// <summary>
    /// An overlay: the screen under it stays visible.
    /// </summary>
    public bool IsOver;

    /// <summary>
    /// A base screen stays visible under the screens shown over it.
    /// </summary>
    public bool IsBase;

    private bool _started;

    private readonly List<GameObject> _nodes = new List<GameObject>();

    public string ShowTag { get; set; }

    public int ShowParam { get; set; }

    public ScreenManager Manager
    {
        get
        {
            ScreenManager manager = GetComponentInParent<ScreenManager>();
            return manager != null ? manager : ScreenManager.CurManager;
        }
    }

    public void SetShowParams(string showTag, int showParam)
    {
        ShowTag = showTag ?? string.Empty;
        ShowParam = showParam;
    }

    protected virtual void OnStart()
    {
        foreach (Button button in GetComponentsInChildren<Button>(true))
        {
            Button b = button;
            b.onClick.AddListener(() => OnBtnClick(b.name, b.GetComponent<ClickAction>()));
        }
    }

    public virtual void OnShow()
    {
        Visible = true;
        if (!_started)
        {
            _started = true;
            OnStart();
        }
    }

    public virtual void OnHide()
    {
        Visible = false;
    }

    protected virtual void OnBtnClick(string btn, ClickAction action)
    {
        if (action != null && !string.IsNullOrEmpty(action.Action))
            Manager.SwitchScreen(action.Action);
    }

    /// <summary>
    /// The part of the screen with the given name, shown or not.
    /// </summary>
    public GameObject GetNode(string nodeName)
    {
        foreach (Transform t in GetComponentsInChildren<Transform>(true))
            if (t.name == nodeName)
            {
                if (!_nodes.Contains(t.gameObject))
                    _nodes.Add(t.gameObject);
                return t.gameObject;
            }
        return null;
    }

    public void ShowNode(string nodeName)
    {
        GameObject node = GetNode(nodeName);
        if (node != null)
            node.SetActive(true);
    }

    public void HideNodes()
    {
        foreach (GameObject node in _nodes)
            if (node != null)
                node.SetActive(false);
    }

    public void SetAllButtonsValid(bool valid)
    {
        foreach (Selectable button in GetComponentsInChildren<Selectable>(true))
            button.interactable = valid;
    }
}
