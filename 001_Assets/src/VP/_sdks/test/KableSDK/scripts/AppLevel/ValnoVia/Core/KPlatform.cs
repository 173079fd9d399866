// Stand-in for the ValnoVia device plugin (native iOS/Android bridge): answers as a desktop build, from the runtime.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using ValnoVia.Util;

namespace ValnoVia.Core
{
	public static class KPlatform
	{
		public static DeviceInfo getDeviceInfo()
		{
			DeviceInfo di = new DeviceInfo();
			di.mobileId = KUtil.getMD5Hash(Environment.MachineName + "/" + Environment.UserName);
			di.osName = Environment.OSVersion.Platform.ToString();
			di.osVersion = RuntimeInformation.OSDescription;
			di.carrierName = string.Empty;
			di.systemLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
			di.country_code = RegionInfo.CurrentRegion.TwoLetterISORegionName;
			return di;
		}

		// a desktop screen counts one pixel per dip
		public static int dip2px(int dip)
		{
			return dip;
		}

		public static int px2dip(int px)
		{
			return px;
		}

		public static bool OtherAudioIsPlaying()
		{
			return false;
		}
	}
}
