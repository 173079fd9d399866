/*
 * Holds one achievement's progress and claim state. IsCompleted treats an item as done once it is
 * claimed or CurrentStep reaches TotalStep, for example 5 of 5.
 */
using ZENLANIX.Net;
using Newtonsoft.Json.Linq;
using FC.DS;
using ZENLANIX;
using ZENLANIX.State;

public class AchievementItemVO
{
	
	public int ID;
	public int DependencyAchievementID;
	public int CurrentStep;
	public int TotalStep;
	public ArenaRewardItemVO[] reward;
	public bool bClaimed;
	
	public bool IsClaimed()
	{
		return (bClaimed);
	}
	
	public bool IsCompleted()
	{
		return (bClaimed || !(CurrentStep < TotalStep));
	}
	
	public void Claim()
	{
		if (CurrentStep != TotalStep)
		{
			return;
		}
	}
	
}
