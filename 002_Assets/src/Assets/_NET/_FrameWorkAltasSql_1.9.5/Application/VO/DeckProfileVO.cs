/*
 * Saved deck presets. Each option holds a list of card ids plus totals, and Check pads or trims
 * the option list to nProfile unlocked slots. While more slots remain below maxProfile, Check then
 * appends one temporary slot priced from slotCost. Parse rebuilds the profile from profileStr and
 * may leave it null, which Check replaces with an empty list. SerializeProfile runs the
 * temporary-slot cleanup on this instance and then writes the deck proxy's profile to JSON.
 */
using System.Collections.Generic;

public class DeckProfileOption
{
	public string name;
	public string[] deck;
	public int totalATK;
	public int totalHP;
	public int totalCost;
	public DeckItemVO heroImg;
	public string rank = "e";
	public int isTempCost;
	public string isTempCostType;
	public bool isTemp = true;
	public int index;


	public DeckProfileOption() {}

	public bool SameWithDeck()
	{
		bool ret = false;
		// Compares element by element against the deck the deck proxy holds now. Order matters, so
		// the same cards in another order do not match, and either array being null gives false.
		string[] cDeck = DeckProxy.GetInstance().GetDeckTableData().ToStrArray();
		if (deck == null || cDeck == null)
			return ret;
		
		int length = deck.Length;
		if (length == cDeck.Length)
		{
			for (int i = 0; i < length; i++) 
			{
				if(!deck[i].Equals(cDeck[i]))
					return ret;
			}
			ret = true;
		}

		return ret;
	}
}

public class DeckLocalProfile {
	public List<DeckProfileOption> options;
}

public class DeckOptionCost 
{
	public DeckOptionCostCondition[] cost;
}

public class DeckOptionCostCondition
{
	public string subType;
	public int count;
	public int type;
	public string extra;
}

public class DeckProfileVO 
{
	public int nProfile = 3;
	public int maxProfile = 10;
	public string profileStr;

	public DeckOptionCost[] slotCost;
	public DeckLocalProfile profile;

	public DeckProfileVO() {}

	public string SerializeProfile()
	{
		string ret = string.Empty;
		ClearTempData();
		try 
		{
			// Serializes the deck proxy's profile, not necessarily this instance's; a serializer
			// exception gives an empty string.
			ret = ZENLANIX.JSON.SerializeObject(DeckProxy.GetInstance().deckProfile.profile);
		} catch (System.Exception) {
			ZENLANIX.Debug.Log("  SerializeObject  " );
		}
		return ret;
	}

	private void ClearTempData()
	{
		try 
		{
			foreach (var pfl in profile.options) 
			{
				if (pfl.isTemp){
					profile.options.Remove(pfl);
				}
			}
		} catch (System.Exception) {
		}
	}

	public void Parse() 
	{
		profile = null;
		if (!string.IsNullOrEmpty(profileStr)) {
			try {
				profile = ZENLANIX.JSON.ParseObject<DeckLocalProfile>(profileStr);
			} catch (System.Exception) {
			}
		}
	}

	private void SetOptions ()
	{
		// Adds non-temporary options up to nProfile, then cuts any extra. Example: with nProfile
		// 3, one saved option gets two added, and five saved options are cut to three.
		for (int i = profile.options.Count; i < nProfile; i++)
		{
			DeckProfileOption profileOption = new DeckProfileOption();
			profileOption.isTemp = false;
			profile.options.Add(profileOption);
		}
		
		if (profile.options.Count > nProfile) {
			profile.options.RemoveRange(nProfile, profile.options.Count - nProfile);
		}
		
		if (nProfile < maxProfile)
		{
			var tmpOption = new DeckProfileOption();
			tmpOption.isTemp = true;
			// slotCost is indexed by nProfile, the first locked slot, and only its first cost
			// condition prices the slot, so slotCost needs more than nProfile entries here.
			// Example: nProfile 3 with maxProfile 10 gives three slots plus one temporary slot
			// priced by slotCost[3].
			tmpOption.isTempCost = slotCost[nProfile].cost[0].count;
			tmpOption.isTempCostType = slotCost[nProfile].cost[0].subType;
			profile.options.Add(tmpOption);
		}
	}

	public void Check()
	{
		if (profile == null)
		{
			profile = new DeckLocalProfile ();
			profile.options = new List<DeckProfileOption>();
		}
		SetOptions();
	}
}
