/// <summary>
/// One entry of FightingRoomVO.rivals, a plain data record.
/// </summary>
public class ArenaRivalItemVO
{
	public string uid;
	public string name;
	public string leader;
	public int difficulty;
	public int winPoint;
	public int costTicket;
	public int status;
	public string dsName;
}
