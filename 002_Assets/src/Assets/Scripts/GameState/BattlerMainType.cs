// subType of a RewardType.battler reward: the kind of battle it opens
public enum BattlerMainType
{
	quest = 1,
	arena = 2,
}
