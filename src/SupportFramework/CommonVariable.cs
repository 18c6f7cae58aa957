using System.IO;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common
{
	/// <summary>
	/// Registry keys, folders and values shared by the support software's components.
	/// </summary>
	public static class CommonVariable
	{
		/// <summary>
		/// HKLM\Software\IXVEVO\HPActiveSupport, opened for reading; null when absent.
		/// </summary>
		public static RegistryKey HPActiveSupportRegKey
		{
			get { return Registry.LocalMachine.OpenSubKey(@"Software\IXVEVO\HPActiveSupport"); }
		}

		/// <summary>
		/// HKLM\Software\IXVEVO\HPWarrantyChecker, opened for reading; null when absent.
		/// </summary>
		public static RegistryKey WarrantyCheckerRegKey
		{
			get { return Registry.LocalMachine.OpenSubKey(@"Software\IXVEVO\HPWarrantyChecker"); }
		}

		/// <summary>
		/// HKLM\Software\IXVEVO\HPWarrantyChecker\PC, the state kept for this PC, opened for
		/// reading; null when absent.
		/// </summary>
		public static RegistryKey PCRegKey
		{
			get { return Registry.LocalMachine.OpenSubKey(@"Software\IXVEVO\HPWarrantyChecker\PC"); }
		}

		/// <summary>
		/// The warranty checker's install folder, the one this library is installed in, without a
		/// trailing separator.
		/// </summary>
		public static string WarrantyCheckerPath
		{
			get { return Path.GetDirectoryName(typeof(CommonVariable).Assembly.Location); }
		}

		/// <summary>
		/// Product line and country code, empty until the program sets them.
		/// </summary>
		public static string pl = string.Empty;
		public static string countryCode = string.Empty;
	}
}
