/*
 * Declares three product values and a struct grouping five public string settings, left null until
 * assigned.
 */
namespace Installer
{
	public enum Product
	{
		DalnoBex,
		BankCyleria,
		Notary
	}

	public struct DataConfig
	{
		public string xml_Root;
		public string xml_AppInfoPath;
		public string defaultReg;
		public string agreementLink;
		public string installPath;
	}
}
