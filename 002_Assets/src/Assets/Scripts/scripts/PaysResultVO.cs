/*
 * Parsed verifyreceipt reply; OnTransactionResponse reads only result["success"].
 */
using System.Collections.Generic;

public class PayResultVO
{
	public Dictionary<string, string> result;

	public int gems;

	public DeckItemVO[] card;
}
