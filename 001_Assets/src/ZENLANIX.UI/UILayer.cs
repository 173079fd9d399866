namespace ZENLANIX.UI
{
    // Screen groups of UIManager by the role of the screen.
    public static class UILayer
    {
        public const int BOTTOM = UIManager.ScreenGroup_GamePlay;
        public const int BattleUI = UIManager.ScreenGroup_GamePlay;
        public const int PopUI = UIManager.ScreenGroup_Popup;
    }
}
