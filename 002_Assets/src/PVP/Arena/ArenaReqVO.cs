/// <summary>
/// One arena requirement; any locked one makes SmallArenaVO.isForbidden return true.
/// </summary>
public class ArenaReqVO
{
	public string type;
	public int min;
	public int max;
	public bool locked;
}
