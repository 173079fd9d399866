// GDS Skill
public class GDS_SkillEffect{
	public int effectId;
	public string effectImg;
	public string effectType;
	public string VFX;
	/// <summary>
	/// BPCost and BP are kept as strings, not numbers.
	/// </summary>
	public string BPCost;
	public string BP;
}

// GDS Help
public class GDS_HelpItem {
	public string label;
	public string button;
	public string title;
	public string content;
	/// <summary>
	/// Numeric id for the button whose text is in button.
	/// </summary>
	public int buttonId;
}
