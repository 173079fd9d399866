// Stand-in for the ValnoVia system plugin (native bridge: screen lock, Google advertising id): a desktop build has no GAID.
using ValnoVia.Core;

namespace ValnoVia.Sys
{
	public class KSysMgr
	{
		static KSysMgr _instance;
		IActionHandler handler;

		public static KSysMgr getInstance()
		{
			if (_instance == null) _instance = new KSysMgr();
			return _instance;
		}

		public void setAcitionHandler(IActionHandler h)
		{
			handler = h;
		}

		public void CallNativeGAID()
		{
			if (handler != null) handler.handleAction("ac_ongetgaid", GetGAID(), this);
		}

		public string GetGAID()
		{
			return string.Empty;
		}
	}
}
