/// <summary>
/// One reward or attachment entry; subType defaults to -1 unless the data sets it.
/// </summary>
public class ArenaRewardItemVO
{
	public int type;
	public int subType = -1;
	public int count;
	public DeckItemVO extra;
}
