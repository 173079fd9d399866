/// <summary>
/// Player info fix.
/// </summary>
public struct S_PlyaerInfoFix
{
    /// <summary>
    /// A default instance has updateTime 0. As a struct, it is copied on assignment.
    /// </summary>
    public float updateTime; // 玩家信息fix 更新时间
}
