/// <summary>
/// Exposes the deck profile slots for binding: partySelectTip reads as owned count over maximum,
/// for example "2 / 5", and options runs Check before returning the profile's list.
/// </summary>
public class SavePartyData
{
	public SavePartyData()
	{
	}


	public string partySelectTip
	{
		get{
			return (DeckProxy.GetInstance().deckProfile.nProfile)+" / "+DeckProxy.GetInstance().deckProfile.maxProfile;
		}
	}

	public System.Collections.Generic.List<DeckProfileOption> options
	{
		get{
			DeckProxy.GetInstance().deckProfile.Check();
			return DeckProxy.GetInstance().deckProfile.profile.options;

		}
	}
	
}
