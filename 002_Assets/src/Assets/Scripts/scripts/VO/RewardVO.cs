/// <summary>
/// Reward entry made of type, subtype and count; isEqual compares only those three and ignores the
/// fix_ text fields.
/// </summary>
public class RewardBaseVO
{
	public bool isEqual(RewardBaseVO vo)
	{
		return this.type == vo.type && this.subtype == vo.subtype && this.count == vo.count;
	}

	public void setValue(int nType, int nSubtype, int nCount)
	{
		this.type = nType;
		this.subtype = nSubtype;
		this.count = nCount;
	}

	public int type;

	public int subtype;

	public int count;

	public string fix_icon;

	public string fix_name;

	public string fix_desc;
}
