using System.Collections.Generic;
using ManagerTasks;
using UnityEngine;

/// <summary>
/// Runs queued tasks (popups such as achievement notices) one after another, in the order they
/// were added. Its object is made on first use and kept across scene loads.
/// </summary>
public class ManagerTaskQueue : MonoBehaviour
{
    private const string ObjectName = "[ManagerTaskQueue]";

    private static ManagerTaskQueue _instance;

    /// <summary>
    /// True while the player plants or gathers on the farm (set by FarmWnd); no task starts then.
    /// </summary>
    public bool _isGatheringMode;

    private readonly Queue<TaskBase> _tasks = new Queue<TaskBase>();
    private TaskBase _current;

    public static ManagerTaskQueue Instance
    {
        get
        {
            if (!_instance)
            {
                GameObject go = new GameObject(ObjectName);
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<ManagerTaskQueue>();
            }
            return _instance;
        }
    }

    public void Add(TaskBase task)
    {
        _tasks.Enqueue(task);
    }

    private void Update()
    {
        if (_current != null)
        {
            if (!_current.IsFinished())
            {
                return;
            }
            _current = null;
        }

        if (_isGatheringMode || _tasks.Count == 0 || !_tasks.Peek().CanStart())
        {
            return;
        }

        _current = _tasks.Dequeue();
        _current.Start();
    }
}
