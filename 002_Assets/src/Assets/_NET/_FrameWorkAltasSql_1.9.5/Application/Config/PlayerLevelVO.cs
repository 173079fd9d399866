/// <summary>
/// Per-level config row: the exp value and the caps on cards, squads, friends and tickets.
/// </summary>
public class PlayerLevelVO
{
    public int level;
    public int exp;
    public int maxCard;
    public int maxSquad;
    public int maxFriend;
    public int maxTicket;
}
