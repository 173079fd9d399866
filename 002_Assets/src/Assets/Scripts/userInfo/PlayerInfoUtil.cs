/*
 * Data classes for a player's profile and related records. BasePlayerInfo holds account, currency,
 * AP/BP, experience and statistics fields, while level-up rewards, unlock conditions and a guild
 * crest sit in their own small classes. PlayerInfo wraps one profile with flags that the profile
 * screen reads to choose between live local data and a copied snapshot of another player. None of
 * the classes has methods, and only a few fields have initializers.
 */
using System.Collections.Generic;


public class BasePlayerInfo
{
    public string uid;                      //user ID
    public string UDID;
    public string name;
    public int createTime;                  //注册时间
    public int clan;
    /// <summary>
    /// exp is the running total. Progress within a level is exp minus lastExp out of nextExp minus
    /// lastExp, so exp 150, lastExp 100 and nextExp 300 mean 50 of 200.
    /// </summary>
    public int exp;                         //经验值
    public int lastExp;                     //当前等级最小经验值
    public int nextExp;                     //当前等级最大经验值
    public int level;
    public int gold;                        //金币数
    public int gems;                        //水晶
    public int curAP;
    public int maxAP;
    public int curBP;
    public int maxBP;
    public int maxCard;                     //最大卡牌数
    public int curCard;                     //当前卡牌数
    public int curFriend;                   //朋友数
    public int maxFriend;
    public int friendPoint;                 //朋友点数
    public int points;                      //积分
    public int fte;                         //新手指引标记
    public int rank;                        //积分排名
    /// <summary>
    /// For other players, the profile screen lower-cases this string and uses it as a rank sprite
    /// name.
    /// </summary>
    public string deckRank;                 //卡组排名（积分）
    public int deckATK;                     //卡组综合攻击力
    public int deckHP;                      //卡组综合HP
    public int star;                        //卡组星数
    public int hero;                        //英雄图片id
    public int heroImg;
    public int recoverAP;
    public int recoverBP;
    public int totalCost;                   //使用水晶总数
    public int pvewin;                      //pve胜利场数
    public int pvpwin;                      //pvp胜利场数
    public int pvplose;                     //pvp失败场数
    public bool arenaLocked;                //是否允许参加战斗
    public int lifeTimeSpent;               //生命周期内总花费
    public string lastPurchase;             //最后一次购买时间
    public string lastLogin;                //最后一次登陆时间
    public string countryCode;              //国家代号
    public int longestStreak;               //游戏中最长连胜场数
    public int uniqueCards;                 //卡牌数量
    public int maxSquad;
    public string dateJoined;               //注册时间
    public LevelUpVO  levelup;              //升级奖励数据
    public string facebookId;               //fb连接id
    public string gamecenterId;             //game center id
    public Dictionary<string, int> achievments;    //成就
    public Dictionary<string, int> leaderboard;    //排行榜
    /// <summary>
    /// Shown as the card figure on the profile screen when viewing another player.
    /// </summary>
    public DeckItemVO leaderCard;                   //队长卡牌
    public S_PlyaerInfoFix fixData;                 //错误的修正
    public UnlockDataVO[] unlockData;               // unlocked data

    public int pvp = 0;                     //pvp场数
    public int wood = 0;                    //获得木头数
    public int stone = 0;                   //获得石头数
    public int kingdom = 0;                 //领土数
    public int castlesNumber = 0;           //城堡数
    public int guildStatus = 0;             //0:未加入公会 1:已加入公会
    public bool firstEventCenterPop = false;
    public int eventCenterVersion = 0;

    #region fix
    /// <summary>
    /// Fields in this region start from set defaults rather than zero or false, such as worldId 1
    /// and eventCenter true.
    /// </summary>
    public int recoverAPSpeed = 180;        
    public int recoverBPSpeed = 60;         
    /// <summary>
    /// Shown as the realm on another player's profile.
    /// </summary>
    public int worldId = 1;                 
    public int newMail = -1;                //-1未知还有没有新邮件，0没有新邮件，1有新邮件
    public bool eventCenter = true;
    #endregion
}

public class UnlockDataVO
{
    public bool unlock;
    public int unlockID;
    /// <summary>
    /// Each condition pairs a count with a type and subtype held in its extra.
    /// </summary>
    public UnlockCondition[] conditions;
}

public class UnlockCondition
{
    public int count;
    public UnlockConditionExtra extra;
}

public class UnlockConditionExtra
{
    public int type;
    public int subtype;
}

public class LevelUpVO
{
    public int maxCardChange;           //最大卡牌数变化
    public int pointsChange;            //积分变化
    public int APChange;                //行动力AP变化
    public int BPChange;                //行动力BP变化
    /// <summary>
    /// Reward entries sit in rewards.extra, each with a type, subtype and count.
    /// </summary>
    public LevelUpExtraVO rewards;      //解锁
}

public class LevelUpExtraVO
{
    public LevelUpRewardItemVO[] extra;
}

public class LevelUpRewardItemVO
{
    public int type;
    public int subtype;
    public int count;
}

public class PlayerInfo
{
    public BasePlayerInfo info;                         //玩家个人信息
    public OtherGuildInfo guild;
    /// <summary>
    /// When true, the profile screen uses info directly and ignores name edit clicks.
    /// </summary>
    public bool isOtherPlayer = false;                  //对方玩家信息
    /// <summary>
    /// Defaults to true, which leaves the profile screen with only a back item. It must be false
    /// for the local player to get the full menu.
    /// </summary>
    public bool useSpecialBack = true;                  //特指按钮
}

public class OtherGuildInfo
{
    public string guildName;
    public int crestStyleId;
    public int crestBaseColor;
    public int crestPrimaryColor;
    public int crestEmblem;
}
