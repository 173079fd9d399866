/*
 * The two byte orders, little-endian and big-endian.
 */
namespace ValnoVia.Util
{
	public enum Endian
	{
		LITTLE_ENDIAN,
		BIG_ENDIAN
	}
}
