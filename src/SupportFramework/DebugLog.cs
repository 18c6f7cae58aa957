using System;
using System.IO;

namespace IXVEVO.SupportFramework.Common.Utilities
{
	public static class DebugLog
	{
		public enum IndentType
		{
			None
		}

		/// <summary>
		/// On when HPActiveSupportRegKey's Debug value is "True" in any case.
		/// </summary>
		public static bool IsDebug
		{
			get
			{
				return string.Compare("True", RegUtil.GetValueAsString(CommonVariable.HPActiveSupportRegKey, "Debug", ""), true) == 0;
			}
		}

		/// <summary>
		/// Appends the message as one line to WarrantyObjectChecker.log in the temp folder.
		/// </summary>
		public static void LogDebugMessage(string message, IndentType indent)
		{
			File.AppendAllText(Path.Combine(Path.GetTempPath(), "WarrantyObjectChecker.log"),
				DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message + Environment.NewLine);
		}
	}
}
