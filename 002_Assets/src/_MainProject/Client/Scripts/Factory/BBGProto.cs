// item ids of the server's item table (1 BP potion, 2 AP potion, 3 arena ticket, 4 summon stone = PropertyUtil.gachaTicketID, 5 rename, 9 streak day, 11 revive)
public class BBGProto
{
	public enum E_ITEM_TYPE
	{
		IT_MANA = 1,
		IT_AP = 2,
		IT_GOLD = 10,
		IT_EXP = 6,
		IT_SUMMON = 4,
		IT_SPACE = 8,
	}
}
