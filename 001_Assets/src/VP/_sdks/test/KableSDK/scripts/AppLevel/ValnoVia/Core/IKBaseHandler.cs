/*
 * An empty marker interface that declares no members.
 */
namespace ValnoVia.Core
{
	public interface IKBaseHandler
	{
	}
}
