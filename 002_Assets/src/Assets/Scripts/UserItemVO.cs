/// <summary>
/// Holds a nested item-type enum whose Summon equals the protocol's IT_SUMMON.
/// </summary>
public class UserItemVO
{
	public enum BaseItemType
	{
		Summon = (int)BBGProto.E_ITEM_TYPE.IT_SUMMON,
	}
}
