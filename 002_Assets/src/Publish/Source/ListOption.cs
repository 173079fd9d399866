/// <summary>
/// Three list operations a caller can request: add, delete, clear.
/// </summary>
public enum ListOption
{
    ADD,
    DELETE,
    CLEAR
}
