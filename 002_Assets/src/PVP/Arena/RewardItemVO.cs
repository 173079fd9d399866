public class RewardItemVO
{
	public int count;
	public string fix_name;
	public string fix_icon;
}
