/*
 * Something that fills itself by decoding a slice of a byte buffer.
 */
namespace ValnoVia.Net
{
	public interface IKPack
	{
		void DecodeByte(byte[] buffer, int offset, int length);
	}
}
