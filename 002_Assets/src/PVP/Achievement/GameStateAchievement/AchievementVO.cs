using ZENLANIX.Net;
using FC.Action;
using Newtonsoft.Json.Linq;
using FC.DS;
using ZENLANIX;
using ZENLANIX.State;

public class AchievementVO
{
    public AchievementItemVO[] items;
  
}
