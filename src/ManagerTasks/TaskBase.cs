namespace ManagerTasks
{
    /// <summary>
    /// A task that ManagerTaskQueue runs in its turn, usually a popup: it waits in the queue until
    /// CanStart, is started once, and the next task waits until it IsFinished.
    /// </summary>
    public abstract class TaskBase
    {
        /// <summary>
        /// True when the task may start now; until then it stays first in the queue.
        /// </summary>
        public virtual bool CanStart()
        {
            return true;
        }

        public abstract void Start();

        public abstract bool IsFinished();
    }
}
