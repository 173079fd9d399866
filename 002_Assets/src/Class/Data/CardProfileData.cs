/*
 * Holds one deck item and a flag for whether its card animates.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class CardProfileData
{
	public DeckItemVO  	item;
	public bool		isAnimationEnable = true;
	
	public CardProfileData()
	{
	}	
}
