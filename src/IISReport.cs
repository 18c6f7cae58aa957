/*
 * Gathers warranty and campaign state from the registry, plus the machine UUID, product line and
 * country code, into one query string and sends it as an HTTPS GET to a fixed support reporting
 * page. PostIISLog is the entry point: it builds the string from the helper readers and hands it
 * to PingWebServer, which appends it to the page address. Each reader catches its own failures and
 * returns null or an empty string, so a missing value drops its parameter instead of stopping the
 * report. Any other exception ends the report and is written to the debug log only when debug
 * logging is on.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Net;
using System.Text;
using System.Web;
using IXVEVO.SupportFramework.Common;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;

namespace WarrantyObjectChecker
{
	/// <summary>
	/// Holds only static members and keeps no state between calls, so every report reads all its
	/// values again.
	/// </summary>
	internal class IISReport
	{
		/// <summary>
		/// Post IIS Log to internal Support server.
		/// </summary>
		internal static void PostIISLog()
		{
			// Building and sending both run inside this try, so a failure anywhere abandons the
			// whole report without reaching the caller.
			try
			{
				// Past a fixed cutoff instant, compared in UTC so the local time zone cannot shift
				// it, no report is built or sent.
				if (DateTime.UtcNow > new DateTime(2020, 12, 31, 23, 59, 59, DateTimeKind.Utc))
					return;

				// Starting the builder with "?" lets PingWebServer append the result straight to
				// the page address, which is why every later parameter begins with "&".
				StringBuilder strbld = new StringBuilder("?");

				// Version and Wc are always sent, even when empty: the registry default here is
				// "", and GetFileVersion returns an empty string when the executable or its
				// version cannot be read.
				strbld.Append("Version=" + RegUtil.GetValueAsString(CommonVariable.WarrantyCheckerRegKey, "Version", ""));
				strbld.Append("&Wc=" + GetFileVersion(CommonVariable.WarrantyCheckerPath + @"\HPWarrantyChecker.exe"));

				// GetSessionID returns null both when the value is absent and when reading fails,
				// and either case leaves SessionId out of the query.
				string strSessionID = GetSessionID();
				if (!string.IsNullOrEmpty(strSessionID))
					strbld.Append("&SessionId=" + HttpUtility.UrlEncode(strSessionID));

				// No serial number is passed, so these three values are read from the warranty key
				// itself rather than from a per-serial subkey.
				string wsd = GetWarrantyData("WSD");
				if (!string.IsNullOrEmpty(wsd))
					strbld.Append("&wsd=" + wsd);


				string wed = GetWarrantyData("WED");
				if (!string.IsNullOrEmpty(wed))
					strbld.Append("&Wed=" + wed);

				string ced = GetWarrantyData("CED");
				if (!string.IsNullOrEmpty(ced))
					strbld.Append("&Ced=" + ced);

				string eosdate = RegUtil.GetValueAsString(CommonVariable.PCRegKey, "EOSDate", null);
				if (!string.IsNullOrEmpty(eosdate))
					strbld.Append("&Eos=" + HttpUtility.UrlEncode(eosdate));

				string ESCount = RegUtil.GetValueAsString(CommonVariable.PCRegKey, "ESCount", null);
				if (!string.IsNullOrEmpty(ESCount))
					strbld.Append("&Ec=" + ESCount);

				// Install is always in the query: an absent value stays empty and gives
				// "&Install=", while a stored value becomes 1 for a case-insensitive "True" and 0
				// for anything else, so "true" gives 1 and "yes" gives 0.
				string strInstall = RegUtil.GetValueAsString(CommonVariable.WarrantyCheckerRegKey, "Install", "");
				if (strInstall != "")
				{
					//to make it backwards compatible VBSifter used true false instead of 1/0;
					strInstall = string.Compare("True", strInstall, true) == 0 ? "1" : "0";
				}
				strbld.Append("&Install=" + strInstall);

				// Uses the same True-to-1 mapping as Install, but unlike Install the parameter is
				// left out entirely when the value is missing or empty.
				string R6OptedIn = RegUtil.GetValueAsString(CommonVariable.WarrantyCheckerRegKey, "R6OptedIn", null);
				if (!string.IsNullOrEmpty(R6OptedIn))
				{
					R6OptedIn = string.Compare("True", R6OptedIn, true) == 0 ? "1" : "0";
					strbld.Append("&R6=" + R6OptedIn);
				}


				// Same mapping and omission rule as R6OptedIn, applied to the value under the PC
				// key.
				string IsObsolete = RegUtil.GetValueAsString(CommonVariable.PCRegKey, "IsObsolete", null);
				if (!string.IsNullOrEmpty(IsObsolete))
				{
					IsObsolete = string.Compare("True", IsObsolete, true) == 0 ? "1" : "0";
					strbld.Append("&Obs=" + IsObsolete);
				}

				string LastCampaign = RegUtil.GetValueAsString(CommonVariable.PCRegKey, "LastCampaign", null);
				if (!string.IsNullOrEmpty(LastCampaign))
					strbld.Append("&Lc=" + LastCampaign);

				string LastDialog = RegUtil.GetValueAsString(CommonVariable.PCRegKey, "LastDialog", null);
				if (!string.IsNullOrEmpty(LastDialog))
					strbld.Append("&Ld=" + LastDialog);

				string LastDialogDate = RegUtil.GetValueAsString(CommonVariable.PCRegKey, "LastDialogDate", null);
				if (!string.IsNullOrEmpty(LastDialogDate))
					strbld.Append("&Ldd=" + HttpUtility.UrlEncode(LastDialogDate));

				string PostponeDate = RegUtil.GetValueAsString(CommonVariable.PCRegKey, "PostponeDate", null);
				if (!string.IsNullOrEmpty(PostponeDate))
					strbld.Append("&Pd=" + HttpUtility.UrlEncode(PostponeDate));

				string CarepackPostponeDate = RegUtil.GetValueAsString(CommonVariable.PCRegKey, "CarepackPostponeDate", null);
				if (!string.IsNullOrEmpty(CarepackPostponeDate))
					strbld.Append("&cpd=" + HttpUtility.UrlEncode(CarepackPostponeDate));

				string PostponeReason = RegUtil.GetValueAsString(CommonVariable.PCRegKey, "PostponeReason", null);
				if (!string.IsNullOrEmpty(PostponeReason))
					strbld.Append("&Pr=" + HttpUtility.UrlEncode(PostponeReason));

				string ReminderCount = RegUtil.GetValueAsString(CommonVariable.PCRegKey, "ReminderCount", null);
				if (!string.IsNullOrEmpty(ReminderCount))
					strbld.Append("&Rc=" + ReminderCount);

				string ResurrectionCode = RegUtil.GetValueAsString(CommonVariable.PCRegKey, "ResurrectionCode", null);
				if (!string.IsNullOrEmpty(ResurrectionCode))
					strbld.Append("&Rcode=" + HttpUtility.UrlEncode(ResurrectionCode));

				string ScheduledTask = RegUtil.GetValueAsString(CommonVariable.PCRegKey, "ScheduledTask", null);
				if (!string.IsNullOrEmpty(ScheduledTask))
					strbld.Append("&Sc=" + HttpUtility.UrlEncode(ScheduledTask));

				string TerminationDate = RegUtil.GetValueAsString(CommonVariable.PCRegKey, "TerminationDate", null);
				if (!string.IsNullOrEmpty(TerminationDate))
					strbld.Append("&Td=" + HttpUtility.UrlEncode(TerminationDate));

				string TerminationReason = RegUtil.GetValueAsString(CommonVariable.PCRegKey, "TerminationReason", null);
				if (!string.IsNullOrEmpty(TerminationReason))
					strbld.Append("&Tr=" + HttpUtility.UrlEncode(TerminationReason));

				string LastAction = RegUtil.GetValueAsString(CommonVariable.PCRegKey, "LastAction", null);
				if (!string.IsNullOrEmpty(LastAction))
					strbld.Append("&La=" + HttpUtility.UrlEncode(LastAction));

				// These three are appended with no presence check, so their parameter names always
				// appear even when the values are empty.
				strbld.Append("&uuid=" + HttpUtility.UrlEncode(UUID));
				strbld.Append("&PL=" + HttpUtility.UrlEncode(CommonVariable.pl));
				strbld.Append("&cc=" + HttpUtility.UrlEncode(CommonVariable.countryCode));

				string MFGDate = RegUtil.GetValueAsString(CommonVariable.PCRegKey, "MFGDate", null);
				if (!string.IsNullOrEmpty(MFGDate))
					strbld.Append("&mfg=" + HttpUtility.UrlEncode(MFGDate));

				// The request runs on the calling thread and can block for up to the ten-second
				// timeout set in PingWebServer.
				PingWebServer(strbld.ToString());
			}
			catch (Exception ex)
			{
				// The whole exception, stack trace included, is logged here, while the helpers log
				// only the message.
				if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exeception in PostIISLog: " + ex, DebugLog.IndentType.None);
			}
		}

		/// <summary>
		/// Getting the file version of the passed value
		/// </summary>
		private static string GetFileVersion(string filePath)
		{
			try
			{
				// Any failure, such as a missing file or a file with no version resource whose
				// FileVersion is null, lands in the catch and yields an empty string.
				return FileVersionInfo.GetVersionInfo(filePath).FileVersion.ToString();
			}
			catch (Exception ex)
			{
				if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in GetFileVersion: " + ex.Message,
								DebugLog.IndentType.None);
			}

			return string.Empty;
		}

		/// <summary>
		/// Get session id
		/// </summary>
		private static string GetSessionID()
		{
			try
			{
				// The using block disposes the subkey handle once the value is read; any exception
				// while opening or reading gives null.
				using (RegistryKey hpsfKey = CommonVariable.HPActiveSupportRegKey.OpenSubKey(@"HPSF\Targeting"))
				{
					return RegUtil.GetValueAsString(hpsfKey, "SessionId", null);
				}
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Get the UUID value
		/// </summary>
		public static string UUID
		{
			get
			{
				// Starts empty so that a missing key or a failed registry read falls through to
				// the WMI query below.
				string uuid = "";
				try
				{
					//Getting the UUID vale from the 32 bit machine only, because the warranty client is having 32 bit code.
					string key = Common.IsHPSA9OrHigher ? @"Software\IXVEVO\System Properties" : @"Software\MellaDor\System Properties";
					// The flag on Common picks which of two System Properties keys holds the
					// value; a missing key leaves uuid empty instead of throwing.
					using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(key))
						if (regKey != null)
							uuid = regKey.GetValue("UUID", "").ToString();
				}
				catch (Exception ex)
				{
					if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception when trying to get UUID: " + ex.Message, DebugLog.IndentType.None);
				}

				// WMI is asked only when the registry gave nothing. If several objects come back,
				// the last one's UUID is kept; a null result from wmiCall makes the foreach throw,
				// which the empty catch absorbs, leaving uuid empty.
				if (string.IsNullOrEmpty(uuid))
				{
					try
					{
						//for WMI query
						using (ManagementObjectCollection results = wmiCall("cimv2", "Select * from Win32_ComputerSystemProduct"))
							foreach (ManagementObject Mobject in results)
								using (Mobject)
									uuid = Mobject["UUID"]?.ToString();
					}
					catch { }
				}
				// May be empty, or null when the WMI property value itself was null.
				return uuid;
			}
		}

		//wmi Queries
		private static ManagementObjectCollection wmiCall(string nSpace, string query)
		{
			try
			{
				// The namespace is appended to root on the local machine, so "cimv2" targets
				// root\cimv2. Any failure while building the scope, building the query or running
				// the search returns null.
				ManagementScope scope = new ManagementScope(@"\\localhost\root\" + nSpace);
				ObjectQuery q = new ObjectQuery(query);
				using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, q))
					return searcher.Get();
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Get the Warranty Data
		/// </summary>
		internal static string GetWarrantyData(string name, string sn = "")
		{
			try
			{
				// With the default empty sn the path ends in a backslash and opens the warranty
				// key itself; a serial number selects its own subkey. An exception returns an
				// empty string, which callers treat the same as the null default for a missing
				// value.
				using (RegistryKey wKey = CommonVariable.HPActiveSupportRegKey.OpenSubKey(@"HPSF\Warranty\" + sn))
				{
					return RegUtil.GetValueAsString(wKey, name, null);
				}
			}
			catch { return string.Empty; }
		}

		/// <summary>
		/// Ping the web server 
		/// </summary>
		private static void PingWebServer(object urlObj)
		{
			//Call this Static method to enable TLS12 for not IXVEVO Warranty checker calls
			SslProtocolUtil.SetSecurityProtocol();

			// The full query is logged before sending when debug logging is on.
			if (DebugLog.IsDebug) DebugLog.LogDebugMessage(urlObj.ToString(), DebugLog.IndentType.None);
			// A non-string argument becomes null here, and the page is then requested with no
			// query at all.
			string urlStr = urlObj as string;
			HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create("https://support-reports.example/helpandsupport/wcData.html" + urlStr);
			webReq.Proxy = WebRequest.DefaultWebProxy;
			// Timeout is in milliseconds, so the request gives up after ten seconds.
			webReq.Timeout = 10000;
			WebResponse webResp = null;
			// The response body is never read, because only delivering the query matters. Errors
			// from the request, HTTP error statuses included, are swallowed, and the finally
			// closes any response to release its connection.
			try
			{
				webResp = webReq.GetResponse();
			}
			catch (Exception) { }
			finally
			{
				if (webResp != null)
					webResp.Close();
			}
		}
	}
}
