using IXVEVO.SupportFramework.Common.Utilities;

namespace IXVEVO.SupportFramework.Common
{
	public static class Common
	{
		/// <summary>
		/// True when the installed support software, the Version value of HPActiveSupportRegKey,
		/// is version 9 or higher; false when the value is absent or unreadable.
		/// </summary>
		public static bool IsHPSA9OrHigher
		{
			get
			{
				string version = RegUtil.GetValueAsString(CommonVariable.HPActiveSupportRegKey, "Version", "");
				int major;
				return int.TryParse(version.Split('.')[0], out major) && major >= 9;
			}
		}
	}
}
