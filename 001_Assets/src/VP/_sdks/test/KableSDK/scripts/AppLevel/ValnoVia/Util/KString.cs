using System.Text.RegularExpressions;

namespace ValnoVia.Util
{
	public static class KString
	{
		// price tier from a store product id ending in its tier, e.g. "com.game.gems.tier5" -> 5
		public static int GetTierFromId(string id)
		{
			Match m = Regex.Match(id ?? string.Empty, "(\\d+)\\D*$");
			return m.Success ? int.Parse(m.Groups[1].Value) : 0;
		}
	}
}
