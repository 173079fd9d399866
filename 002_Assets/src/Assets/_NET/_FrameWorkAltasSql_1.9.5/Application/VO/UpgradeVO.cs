/*
 * Update payload pairing a versioned config (GDSVO) with a versioned string table.
 */
using System.Collections.Generic;

public class UpgradeVO
{
	public UP_GDSVO gds;
	public UP_STRVO str;
}

public class UP_GDSVO
{
	public string version;
	public GDSVO context;
}

public class UP_STRVO
{
	public string version;
	public Dictionary<string,object> context;
}
