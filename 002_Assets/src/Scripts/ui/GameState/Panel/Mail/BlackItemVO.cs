/// <summary>
/// One blocked player; select marks it for BlackListVO.GetSelectCount.
/// </summary>
public class BlackItemVO
{
	public int uid;
	public string name;
	public string leader;
	public int timestamp;
	public bool select;
}
