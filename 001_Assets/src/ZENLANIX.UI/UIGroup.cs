using UnityEngine;

namespace ZENLANIX.UI
{
    // A node that holds child nodes (base of panels, lists and bars).
    [ExecuteInEditMode]
    public class UIGroup : UINode
    {
    }
}
