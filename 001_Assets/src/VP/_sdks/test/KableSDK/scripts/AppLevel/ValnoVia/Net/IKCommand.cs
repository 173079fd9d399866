/*
 * Something that encodes itself into bytes for sending.
 */
namespace ValnoVia.Net
{
	public interface IKCommand
	{
		byte[] EncodeToSend();
	}
}
