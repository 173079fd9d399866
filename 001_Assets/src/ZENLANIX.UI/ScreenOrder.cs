/*
 * Screen order values: one UIManager group constant, and a fixed 30.
 */
namespace ZENLANIX.UI
{
    public enum ScreenOrder
    {
        QUEST_DIALOG = UIManager.ScreenGroup_Popup,
        VERY_TOP = 30,
    }
}
