/*
 * The achievement payload, which GameStateAchievement sorts and then stores whole.
 */
using ZENLANIX.Net;
using Newtonsoft.Json.Linq;
using FC.DS;
using ZENLANIX;
using ZENLANIX.State;

public class AchievementVO
{
    public AchievementItemVO[] items;
  
}
