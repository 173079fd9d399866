/*
 * Each member takes its value from the UIManager constant it names.
 */
namespace ZENLANIX.UI
{
    public enum ScreenGroupEnum
    {
        Levelup = UIManager.ScreenGroup_Popup,
        Loading = UIManager.ScreenGroup_Loading,
        Mask = UIManager.ScreenGroup_Confirm,
        Waiting = UIManager.ScreenGroup_Connecting,
    }
}
