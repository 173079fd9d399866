/// <summary>
/// Two reward tables of an arena, might and rank, both starting empty.
/// </summary>
public class AllRewardsVO
{
	public ArenaRewardVO[] might = new ArenaRewardVO[0];
	public ArenaRewardVO[] rank = new ArenaRewardVO[0];
}
