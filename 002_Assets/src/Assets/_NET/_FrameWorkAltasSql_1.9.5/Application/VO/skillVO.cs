/// <summary>
/// One skill config row; the switch fields are kept as strings, and next starts at -1 unless set.
/// </summary>
public class SkillVO
{
	public int skillId ; 
	public int skillImg ;
	public string skillType ;

	public string switchClan ;
	public string switchSpecial ; 
	public string switchStar ; 
	public string switchCardLevel ; 
	public string switchHPNum ; 
	public string switchATKNum ; 
	public string switchFull ; 
	public string switchEvolveLevel; 
	public string rarity;
	public string effects;
	public string VFX;

	public int next = -1;

	public SkillVO () {}
}
