/// <summary>
/// Gives Summon the protocol's IT_SUMMON item type as its value.
/// </summary>
public enum UserItemType
{
	Summon = (int)BBGProto.E_ITEM_TYPE.IT_SUMMON,
}
