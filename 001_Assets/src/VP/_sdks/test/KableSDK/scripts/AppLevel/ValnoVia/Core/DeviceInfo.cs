/*
 * A plain record of the device's id, OS, carrier, language and country.
 */
namespace ValnoVia.Core
{
	public class DeviceInfo
	{
		public string mobileId;
		public string osName;
		public string osVersion;
		public string carrierName;
		public string systemLanguage;
		public string country_code;
	}
}
