/// <summary>
/// One card row of the game config, keyed by its ID in GDSVO.card. ToDeckItemVO builds a fresh
/// level-1 runtime card from it, with BPCOST becoming cost. Clan goes through the DeckItemVO clan
/// setter, so values above 2 become 2 and all others become 1.
/// </summary>
public class GDS_CardVO
{
    public int ID;
    public int baseId = 0;
    public int evolveLevel = 0;
    public int nextEvolve = 0;
    public string Name;
    public int Star;
    public int BPCOST;
    public int Clan;
    public string GrowType;
    public int Gender;
    public int SkillID;
    public int HP;
    public int ATK;
    public int MaxLevel;
    public string Description;
    public int imgID = 0;
    public int OTAVersion;
 	public int resType;
	public string specieType;
	public int isGiant;
	public string TriggerVFX;
	public string VFX;
		
	public DeckItemVO ToDeckItemVO () 
	{
		return new DeckItemVO() {
				id          = ID,
				baseId      = baseId,
				evolveLevel = evolveLevel,
				star        = Star,
				clan        = Clan,
				skillId     = SkillID,
				HP          = HP,
				ATK         = ATK,
				maxLevel    = MaxLevel,
				imgID       = imgID,
				level       = 1,
			   resType      = resType,
			   specieType   = specieType,
			   isGiant      = isGiant,
			   cost         = BPCOST
		};
	}
}
