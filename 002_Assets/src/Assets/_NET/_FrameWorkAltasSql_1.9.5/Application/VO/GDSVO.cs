/*
 * Root shape of the parsed game config. Most tables are string-keyed dictionaries (cards, skills,
 * rarity, grow, evolve, special-enhance and player-level rows), and the crest pieces are arrays.
 * GDSUtil parses this once and looks rows up by the number's text, such as rare["3"].
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FC.DS;
// AUTO GENERATE CODE!! DON'T MODIFY THIS FILE MANUALLY!!
public class GDSVO{
	public Dictionary<string, SkillVO> skill;
	public Dictionary<string, GDS_SkillEffect> skillEffect;
	public Dictionary<string, GDS_RareVO> rare;
	public Dictionary<string, GDS_GrowVO> grow;
	public Dictionary<string, GDS_CardVO> card;
	public Dictionary<string, GDS_CardEvloveLevelVO> evolveLevel;
	public Dictionary<string, GDS_SpecialEnhanceVO> specialEnhance;
	public Dictionary<string, GDS_HelpItem[]> help;
	public GDS_CrestStyle[] CrestStyle;
	public GDS_CrestColor[] CrestColor;
	public GDS_CrestEmblem[] CrestEmblem;
	public GDS_CrestShape[] CrestShape;
	public string[] imgBoss;
	public string[] imgQuest;
	public Hashtable userVoice;
	/// <summary>
	/// GDSUtil.gds_GetUnlockLevel fills this from the store when the parse leaves it null.
	/// </summary>
	public Dictionary<string, PlayerLevelVO> playerLevel;
	public RENNOTO.KFile[] ota;
}

public class GDS_Cost{
	public string type;
	public string subType;
	public int count;
	public string extra;
}

public class GDS_CrestShape{
	public int CrestShapeID;
	/// <summary>
	/// IsPremium is an int here but a bool on the other crest types.
	/// </summary>
	public int IsPremium;
	public string CrestShapeImageName;
	public int Version;
}

public class GDS_CrestStyle{
	public int CrestStyleID;
	public bool IsPremium;
	public GDS_Cost[] Cost;
	public string CrestStyleImageName;
	public int Version;
}

public class GDS_CrestColor{
	public int CrestColorID;
	public int CrestColorType;
	public bool IsPremium;
	public int CrestColorR;
	public int CrestColorG;
	public int CrestColorB;
}

public class GDS_CrestEmblem{
	public int CrestEmblemID;
	public int CrestType;
	public bool IsPremium;
	public GDS_Cost[] Cost;
	public string CrestImageName;
	public int Version;
}

public class SecretarySpeechVO{
	public int id;
	public int type;
	public int level;
	public string trigger;
	public int priority;
	public int fteFlag;
	public string content;
}
