/*
 * Base for objects that forward named actions to one optional handler; when no handler is set,
 * actions are dropped.
 */
namespace ValnoVia.Core
{
	public class KBaseActionHandelr
	{
		public const string Action_Auth = ValnoVia.Net.KNetConst.AC_SOCKET_AUTHED;

		public IActionHandler handler;

		protected void SendActionToHander(string action, object data)
		{
			if (handler != null) {
				handler.handleAction(action, data, this);
			}
		}
	}
}
