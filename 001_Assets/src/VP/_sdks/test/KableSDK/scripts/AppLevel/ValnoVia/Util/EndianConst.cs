/*
 * Shorthand for the big-endian byte order.
 */
namespace ValnoVia.Util
{
	public static class EndianConst
	{
		public const Endian BIG = Endian.BIG_ENDIAN;
	}
}
