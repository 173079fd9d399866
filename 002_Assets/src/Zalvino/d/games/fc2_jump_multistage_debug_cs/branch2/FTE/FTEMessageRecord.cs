using UnityEngine;

// Remembers the FTE step reached online, until the FTE is completed.
public static class FTEMessageRecord
{
	public const string PrefKey = "FTEMessageRecord";

	public static void SetFTEStep(int stage, int step)
	{
		PlayerPrefs.SetString(PrefKey, stage + "," + step);
	}

	public static void Flush()
	{
		PlayerPrefs.DeleteKey(PrefKey);
	}
}
