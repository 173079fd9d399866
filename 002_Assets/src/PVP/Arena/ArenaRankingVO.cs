/// <summary>
/// One ranking row; ArenaRankingListVO.mergeSelfData finds the player's row by uid.
/// </summary>
public class ArenaRankingVO
{
	public int uid;
	public string name;
	public int rank;
	public int points;
}
