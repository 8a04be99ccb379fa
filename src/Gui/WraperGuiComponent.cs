 
/*
 * A GuiComponent that only keeps a counter and passes each added amount to the callback given at
 * construction. Refresh and ShowWindow do nothing.
 */
namespace Gui
{
    public class WraperGuiComponent : GuiComponent
    {
        private int _count;
        private UnityEngine.Events.UnityAction<int> _onUnityAction;

        public WraperGuiComponent(int startCount, UnityEngine.Events.UnityAction<int> action)
        {
            _count = startCount;
            _onUnityAction = action;
        }

        public void Add(int count)
        {
            _count += count;
            if (_onUnityAction != null)
            {
                // The callback receives the amount just added, not the new total, and a null
                // callback is skipped.
                _onUnityAction(count);
            }
        }

        public void Init(int count)
        {
            _count = count;
        }

        public void Refresh()
        {
        }

        public void ShowWindow()
        {
        }
    }
}
