using UnityEngine;

namespace Gui
{
    /// <summary>
    /// An item of a scrolled list that HideListItemComponent hides while it is out of view.
    /// </summary>
    public interface HideListItemInterface
    {
        Vector3 GetPosition();

        void ShowItem(bool show);
    }
}
