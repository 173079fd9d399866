/// <summary>
/// Arena status values; MAX equals 4, the count before it.
/// </summary>
public enum ArenaStatusT
{
    INVAILD,
    OPENNING,
    EXPERIED,
    PREOPEN,
    MAX
}
