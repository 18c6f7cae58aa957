/*
 * Works out a two-letter country code for the user and groups countries into product regions. The
 * preferred route finds the first running process with a fixed name, reads the user SID from its
 * process token through the Win32 token functions, and maps the Nation value in that user's
 * international geo settings under HKEY_USERS to a code. When no SID or key is found, it falls
 * back to the RFC 1766 tag of the caller's own geo location, read with GetGeoInfo using the GEOID
 * fetched in the constructor. GetProductRegionCodesForCountry works separately from an embedded
 * XML mapping and caches its last result in static fields shared by all callers.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.Utilities;

namespace WarrantyObjectChecker
{
	/// <summary>
	/// Class to Get the Country Code
	/// </summary>
	public class LangCountry
	{
		/// <summary>
		/// Hold the Country Info
		/// </summary>
		public class RegionInfo
		{
			/// <summary>
			/// Comma-joined RegionCodes of every country in the same region. When filled it begins
			/// with a comma, and it stays empty when the country or its region is not found.
			/// </summary>
			public string ProductRegionCodes;

			/// <summary>
			/// Text of the Region element found for the country; empty when the country code has no
			/// entry.
			/// </summary>
			public string CountryRegion;

			/// <summary>
			/// Both fields start as empty strings, so appending to ProductRegionCodes never starts
			/// from null.
			/// </summary>
			public RegionInfo()
			{
				ProductRegionCodes = String.Empty;
				CountryRegion = String.Empty;
			}
		}
		
		/// <summary>
		/// Get the Geo ID for the given geo class
		/// </summary>
		[DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
		private static extern int GetUserGeoID(int geoclass);

		/// <summary>
		/// Get the Geo Information
		/// </summary>
		[DllImport("Kernel32.dll", EntryPoint = "GetGeoInfoA", CharSet = CharSet.Auto)]
		private static extern int GetGeoInfo(int geoid,
												int GeoType,
												[MarshalAs(UnmanagedType.LPStr)] 
												System.Text.StringBuilder lpGeoData,
												int cchData,
												int langid);

		/// <summary>
		/// Fills a caller-supplied buffer with the requested token data; if the buffer is too
		/// small, the call fails and reqLength receives the size needed.
		/// </summary>
		[DllImport("advapi32", CharSet = CharSet.Auto)]
		private static extern bool GetTokenInformation(
			IntPtr hToken,
			TOKEN_INFORMATION_CLASS tokenInfoClass,
			IntPtr TokenInformation,
			int tokeInfoLength,
			ref int reqLength
			);


		/// <summary>
		/// Creates a new token from an existing one; here it turns the process token into a primary
		/// token with query rights.
		/// </summary>
		[DllImport("advapi32.dll", SetLastError = true)]
		static extern bool DuplicateTokenEx(
			   IntPtr hExistingToken,
			   uint dwDesiredAccess,
			   ref SECURITY_ATTRIBUTES lpThreadAttributes,
			   int ImpersonationLevel,
			   int dwTokenType,
			   ref IntPtr phNewToken);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool CloseHandle(IntPtr hObject);

		/// <summary>
		/// Opens the access token of a process with the rights given in DesiredAccess.
		/// </summary>
		[DllImport("advapi32.dll", SetLastError = true)]
		static extern bool OpenProcessToken(IntPtr ProcessHandle,
			UInt32 DesiredAccess, ref IntPtr TokenHandle);

		/// <summary>
		/// Turns a binary SID into its "S-1-..." text form, which is also the name of that user's
		/// hive under HKEY_USERS.
		/// </summary>
		[DllImport("advapi32", CharSet = CharSet.Auto)]
		private static extern bool ConvertSidToStringSid(
			IntPtr pSID,
			[In, Out, MarshalAs(UnmanagedType.LPTStr)] ref string pStringSid);


		private const int GEO_NATION = 0x0001;
		private const int GEO_LATITUDE = 0x0002;
		private const int GEO_LONGITUDE = 0x0003;
		private const int GEO_ISO2 = 0x0004;
		private const int GEO_ISO3 = 0x0005;
		private const int GEO_RFC1766 = 0x0006;
		private const int GEO_LCID = 0x0007;
		private const int GEO_FRIENDLYNAME = 0x0008;
		private const int GEO_OFFICIALNAME = 0x0009;
		private const int GEO_TIMEZONES = 0x000A;
		private const int GEO_OFFICIALLANGUAGES = 0x000B;
		private const int GEOCLASS_NATION = 16;
		private const int GEOCLASS_REGION = 14;
		private const int GEOID_NOT_AVAILABLE = -1;
		/// <summary>
		/// These access rights are combined as flags, so TOKEN_ASSIGN_PRIMARY | TOKEN_DUPLICATE |
		/// TOKEN_QUERY is 0x000B.
		/// </summary>
		private const uint TOKEN_DUPLICATE = 0x0002;
		private const uint TOKEN_QUERY = 0x0008;
		private const uint TOKEN_ASSIGN_PRIMARY = 0x0001;
		#region Native definitions

		/// <summary>
		/// Values follow the native impersonation levels in order, starting at zero; only
		/// SecurityIdentification is passed.
		/// </summary>
		internal enum SECURITY_IMPERSONATION_LEVEL
		{
			SecurityAnonymous,
			SecurityIdentification,
			SecurityImpersonation,
			SecurityDelegation
		}

		/// <summary>
		/// TokenPrimary is set to 1 to match the native numbering, and TokenImpersonation follows
		/// as 2.
		/// </summary>
		internal enum TOKEN_TYPE
		{
			TokenPrimary = 1,
			TokenImpersonation
		}

		#endregion

		// Variables to hold country Info
		StringBuilder geoData = new StringBuilder(64);
		/// <summary>
		/// gId is fetched once, in the constructor, so a location change after construction is not
		/// seen by that instance. The 64-character geoData buffer is shared by both tag methods and
		/// overwritten on each call, so concurrent calls on one instance write into the same
		/// buffer.
		/// </summary>
		private int gId; //holds the GEOID

		/// <summary>
		/// Static, so the cached region result is shared by every instance and replaced whenever a
		/// different country is requested.
		/// </summary>
		private static RegionInfo RegionInfoObj = null;
		private static string RegionInfoCountry = null; //the country RegionInfoObj was built for
		public LangCountry()
		{
			// GEOCLASS_NATION asks for the user's country-level location; the GEOID is kept for
			// the later GetGeoInfo calls.
			gId = GetUserGeoID(GEOCLASS_NATION);
		}

		public string GetLangCountryCode()
		{

			// Asks for the RFC 1766 tag of the stored GEOID, in the current UI language, and
			// returns it trimmed and lower-cased, so "en-US" becomes "en-us".
			GetGeoInfo(gId, GEO_RFC1766, geoData, 64, CultureInfo.CurrentUICulture.LCID);
			return geoData.ToString().Trim().ToLower();
		}

		/// <summary>
		/// Get the Country Code
		/// </summary>
		public string GetCountryCode()
		{
			GetGeoInfo(gId, GEO_RFC1766, geoData, 64, CultureInfo.CurrentUICulture.LCID);
			// The first three characters of the tag are dropped, so "en-US" gives "US". With no
			// location set the tag is empty, and the country is "WW", as for an empty Nation.
			string tag = geoData.ToString().Trim().ToUpper();
			return tag.Length > 3 ? tag.Substring(3) : "WW";
		}
		#region TOKEN_INFORMATION_CLASS enum

		/// <summary>
		/// Numbering starts at 1 to match the native token information classes, so TokenUser is
		/// passed as 1; it is the only member used.
		/// </summary>
		private enum TOKEN_INFORMATION_CLASS
		{
			TokenUser = 1,
			TokenGroups,
			TokenPrivileges,
			TokenOwner,
			TokenPrimaryGroup,
			TokenDefaultDacl,
			TokenSource,
			TokenType,
			TokenImpersonationLevel,
			TokenStatistics,
			TokenRestrictedSids,
			TokenSessionId
		}

		#endregion

		#region TOKEN_USER structure

		/// <summary>
		/// Layout of the TokenUser data that GetTokenInformation writes: one SID_AND_ATTRIBUTES
		/// entry for the token's user, read back with Marshal.PtrToStructure.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct TOKEN_USER
		{
			public SID_AND_ATTRIBUTES User;
		}

		#endregion

		#region SID_AND_ATTRIBUTES structure

		/// <summary>
		/// Sid points into the same buffer that GetTokenInformation filled, so it is only valid
		/// until that buffer is freed.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct SID_AND_ATTRIBUTES
		{
			internal IntPtr Sid;
			internal int Attributes;
		}

		#endregion

		#region SECURITY_ATTRIBUTES structure

		/// <summary>
		/// nLength must hold the marshalled size of the structure, which GetPrimaryToken sets
		/// before the call; a null descriptor gives the new token default security.
		/// </summary>
		internal struct SECURITY_ATTRIBUTES
		{
			public uint nLength;
			public IntPtr lpSecurityDescriptor;
			public bool bInheritHandle;
		}

		#endregion



		#region GetPrimaryToken

		/// <summary>
		/// Returns a duplicated primary token for the process, or IntPtr.Zero when opening or
		/// duplicating fails. An unknown process id throws ArgumentException, which is rethrown.
		/// The caller owns the returned handle and must close it, as GetSidFromPid does.
		/// </summary>
		[SecurityPermission(SecurityAction.LinkDemand,
								Flags = SecurityPermissionFlag.ControlThread)]
		private static IntPtr GetPrimaryToken(int processId)
		{
			var token = IntPtr.Zero;
			var primaryToken = IntPtr.Zero;
			Process process = null;

			try
			{
				// GetProcessById throws ArgumentException when no process has this id, for example
				// when it exited after being listed.
				process = Process.GetProcessById(processId);
			}
			catch (ArgumentException)
			{
				string.Format("ProcessID {0} Not Available", processId);
				throw;
			}

			// The process handle is used only to open its token with TOKEN_DUPLICATE, the one
			// right DuplicateTokenEx needs on the source token.
			var ph = process.Handle;

			//ref: http://msdn.microsoft.com/en-us/library/aa374909.aspx
			if (OpenProcessToken(ph, TOKEN_DUPLICATE, ref token))
			{
				// The size is set from the marshalled struct before DuplicateTokenEx reads it.
				SECURITY_ATTRIBUTES sa = new SECURITY_ATTRIBUTES();
				sa.nLength = (uint)Marshal.SizeOf(sa);

				//ref: http://msdn.microsoft.com/en-us/library/aa446617.aspx
				bool result = DuplicateTokenEx(
						 token,
						 TOKEN_ASSIGN_PRIMARY | TOKEN_DUPLICATE | TOKEN_QUERY,
						 ref sa,
						  (int)SECURITY_IMPERSONATION_LEVEL.SecurityIdentification,
						 (int)TOKEN_TYPE.TokenPrimary,
						 ref primaryToken);

				// The original token is closed whether or not duplication worked; only the
				// duplicate, if any, leaves this method.
				CloseHandle(token);


				if (!result)
				{
					string.Format("DuplicateTokenEx Error: {0}", Marshal.GetLastWin32Error());
				}

			}
			else
			{
				string.Format("OpenProcessToken Error: {0}", Marshal.GetLastWin32Error());
			}

			process.Dispose();
			// primaryToken is still IntPtr.Zero when either call failed, and GetSidFromPid skips
			// closing it in that case.
			return primaryToken;
		}

		#endregion

		#region Get SID from PID

		[SecurityPermission(SecurityAction.LinkDemand,
									Flags = SecurityPermissionFlag.ControlThread)]
		public static string GetSidFromPid(int pid)
		{
			// 256 bytes holds the TOKEN_USER entry and the SID stored after it; if more were
			// needed, GetTokenInformation would fail and the method would return an empty string.
			const int SID_SIZE = 256;

			// Called before the try, so an ArgumentException for an unknown process id leaves this
			// method before the buffer is allocated.
			var primaryToken = GetPrimaryToken(pid);
			string sid = String.Empty;

			var ptrUser = Marshal.AllocHGlobal(SID_SIZE);
			try
			{
				int returnLength = SID_SIZE;


				// returnLength is both the buffer size passed in and the size written back. With a
				// zero token from a failed duplicate the call fails, and sid stays empty.
				if (GetTokenInformation(primaryToken,
										  TOKEN_INFORMATION_CLASS.TokenUser,
										  ptrUser,
										  returnLength,
										  ref returnLength))
				{
					// The structure is read from the start of the buffer, and its Sid points
					// further into that buffer, so the conversion must happen before the finally
					// frees it.
					TOKEN_USER tokenUser = (TOKEN_USER)Marshal.PtrToStructure(ptrUser, typeof(TOKEN_USER));

					// On success sid receives the text form beginning "S-1-"; otherwise it keeps
					// its empty value.
					ConvertSidToStringSid(tokenUser.User.Sid, ref sid);
				}
			}
			catch (Exception)
			{

			}
			finally
			{
				// The buffer is freed and the duplicated token closed here on success, failure and
				// exception alike.
				Marshal.FreeHGlobal(ptrUser);
				if (primaryToken != IntPtr.Zero)
					CloseHandle(primaryToken);
			}
			return sid;
		}

		public static string GetSIDValue()
		{
			string SIDValue = "";
			try
			{
					// Only the first process with this name is used: the loop breaks after its
					// first pass, and with no such process the result stays empty.
					Process[] processes = Process.GetProcessesByName("HPSF");
					for (int idx = 0; idx < processes.Length; ++idx)
					{
						// Each call opens and duplicates the token afresh; nothing is cached
						// between calls.
						SIDValue = GetSidFromPid(processes[idx].Id);
						break;
					}
			}
			catch
			{
				// Any exception, including the ArgumentException rethrown when the process exited
				// in between, returns an empty string instead of throwing.
				return SIDValue;
			}
			return SIDValue;
		}


		/// <summary>
		/// Get the Country Code for the Current User
		/// </summary>
		public string GetCountryCodeForCurrentUser()
		{
			// An empty SID, because the process is missing or its token could not be read, falls
			// back to the caller's own geo setting.
			string sid = GetSIDValue();
			if (sid == "")
				return GetCountryCode();

			// The user's hive under HKEY_USERS is named by the SID string, so this reads that
			// user's geo settings even when running as another account. The hive is only there
			// while the profile is loaded; otherwise the key is null and the fallback applies.
			RegistryKey rKey = Registry.Users.OpenSubKey(sid + @"\Control Panel\International\geo");

			if (rKey == null)
				return GetCountryCode();

			// Nation holds the user's GEOID as text; a missing value reads as "" and reaches the
			// default case.
			string ret = rKey.GetValue("Nation", "").ToString();
			rKey.Close();
			// Each known GEOID string maps to its two-letter code. Matching is exact on the text,
			// so a value with leading zeros or spaces misses every case.
			switch (ret)
			{
				case "3":
					return "AF";
				case "6":
					return "AL";
				case "8":
					return "AD";
				case "9":
					return "AO";
				case "10":
					return "AS";
				case "10028789":
					return "AX";
				case "4":
					return "DZ";
				case "15":
					return "AI";
				case "2":
					return "AG";
				case "11":
					return "AR";
				case "7":
					return "AM";
				case "1":
					return "AW";
				case "12":
					return "AU";
				case "14":
					return "AT";
				case "5":
					return "AZ";
				case "19":
					return "BW";
				case "22":
					return "BS";
				case "17":
					return "BH";
				case "23":
					return "BD";
				case "18":
					return "BB";
				case "28":
					return "BJ";
				case "29":
					return "BY";
				case "21":
					return "BE";
				case "24":
					return "BZ";
				case "20":
					return "BM";
				case "26":
					return "BO";
				case "27":
					return "MM";
				case "25":
					return "BA";
				case "32":
					return "BR";
				case "34":
					return "BT";
				case "35":
					return "BG";
				case "37":
					return "BN";
				case "38":
					return "BI";
				case "40":
					return "KH";
				case "39":
					return "CA";
				case "41":
					return "TD";
				case "43":
					return "CG";
				case "44":
					return "CD";
				case "47":
					return "KY";
				case "46":
					return "CL";
				case "45":
					return "CN";
				case "49":
					return "CM";
				case "50":
					return "KM";
				case "135":
					return "CX";
				case "48":
					return "CC";
				case "51":
					return "CO";
				case "58":
					return "CK";
				case "54":
					return "CR";
				case "55":
					return "CF";
				case "56":
					return "CU";
				case "57":
					return "CV";
				case "108":
					return "HR";
				case "59":
					return "CY";
				case "75":
					return "CZ";
				case "61":
					return "DK";
				case "62":
					return "DJ";
				case "63":
					return "DM";
				case "65":
					return "DO";
				case "66":
					return "EC";
				case "67":
					return "EG";
				case "69":
					return "GQ";
				case "71":
					return "ER";
				case "72":
					return "SV";
				case "73":
					return "ET";
				case "70":
					return "EE";
				case "78":
					return "FJ";
				case "77":
					return "FI";
				case "80":
					return "FM";
				case "81":
					return "FO";
				case "84":
					return "FR";
				case "76":
					return "GF";
				case "86":
					return "GM";
				case "87":
					return "GA";
				case "88":
					return "GE";
				case "94":
					return "DE";
				case "89":
					return "GH";
				case "98":
					return "GR";
				case "90":
					return "GI";
				case "91":
					return "GD";
				case "93":
					return "GL";
				case "96":
					return "GP";
				case "99":
					return "GT";
				case "100":
					return "GN";
				case "101":
					return "GY";
				case "103":
					return "HT";
				case "106":
					return "HN";
				case "104":
					return "HK";
				case "109":
					return "HU";
				case "110":
					return "IS";
				case "113":
					return "IN";
				case "114":
					return "IO";
				case "111":
					return "ID";
				case "116":
					return "IR";
				case "119":
					return "CI";
				case "121":
					return "IQ";
				case "68":
					return "IE";
				case "117":
					return "IL";
				case "118":
					return "IT";
				case "124":
					return "JM";
				case "122":
					return "JP";
				case "126":
					return "JO";
				case "137":
					return "KZ";
				case "129":
					return "KE";
				case "131":
					return "KP";
				case "133":
					return "KI";
				case "134":
					return "KR";
				case "136":
					return "KW";
				case "130":
					return "KG";
				case "138":
					return "LA";
				case "140":
					return "LV";
				case "139":
					return "LB";
				case "141":
					return "LT";
				case "142":
					return "LR";
				case "145":
					return "LI";
				case "146":
					return "LS";
				case "147":
					return "LU";
				case "148":
					return "LY";
				case "151":
					return "MO";
				case "149":
					return "MG";
				case "167":
					return "MY";
				case "160":
					return "MU";
				case "165":
					return "MV";
				case "166":
					return "MX";
				case "152":
					return "MD";
				case "156":
					return "MW";
				case "158":
					return "MC";
				case "154":
					return "MN";
				case "155":
					return "MS";
				case "157":
					return "ML";
				case "159":
					return "MA";
				case "162":
					return "MR";
				case "163":
					return "MT";
				case "176":
					return "NL";
				case "168":
					return "MZ";
				case "169":
					return "AN";
				case "170":
					return "NC";
				case "178":
					return "NP";
				case "180":
					return "NR";
				case "183":
					return "NZ";
				case "182":
					return "NI";
				case "175":
					return "NG";
				case "52":
					return "MP";
				case "177":
					return "NO";
				case "164":
					return "OM";
				case "190":
					return "PK";
				case "161498099":
					return "PS";
				case "192":
					return "PA";
				case "194":
					return "PG";
				case "185":
					return "PY";
				case "187":
					return "PE";
				case "195":
					return "PW";
				case "196":
					return "GW";
				case "201":
					return "PH";
				case "191":
					return "PL";
				case "193":
					return "PT";
				case "202":
					return "PR";
				case "197":
					return "QA";
				case "198":
					return "RE";
				case "200":
					return "RO";
				case "203":
					return "RU";
				case "204":
					return "RW";
				case "207":
					return "KN";
				case "208":
					return "SC";
				case "210":
					return "SN";
				case "214":
					return "SM";
				case "218":
					return "LC";
				case "248":
					return "VC";
				case "259":
					return "WS";
				case "205":
					return "SA";
				case "215":
					return "SG";
				case "143":
					return "SK";
				case "212":
					return "SI";
				case "213":
					return "SL";
				case "30":
					return "SB";
				case "209":
					return "ZA";
				case "216":
					return "SO";
				case "217":
					return "ES";
				case "219":
					return "SD";
				case "42":
					return "LK";
				case "181":
					return "SR";
				case "220":
					return "SJ";
				case "221":
					return "SE";
				case "222":
					return "SY";
				case "223":
					return "CH";
				case "232":
					return "TG";
				case "237":
					return "TW";
				case "228":
					return "TJ";
				case "227":
					return "TH";
				case "225":
					return "TT";
				case "231":
					return "TO";
				case "233":
					return "ST";
				case "234":
					return "TN";
				case "235":
					return "TR";
				case "236":
					return "TV";
				case "238":
					return "TM";
				case "239":
					return "TZ";
				case "229":
					return "TC";
				case "240":
					return "UG";
				case "241":
					return "UA";
				case "224":
					return "AE";
				case "242":
					return "GB";
				case "244":
					return "US";
				case "245":
					return "BF";
				case "246":
					return "UY";
				case "247":
					return "UZ";
				case "174":
					return "VU";
				case "206":
					return "PM";
				case "249":
					return "VE";
				case "251":
					return "VN";
				case "250":
					return "VG";
				case "252":
					return "VI";
				case "253":
					return "VA";
				case "254":
					return "NA";
				case "257":
					return "EH";
				case "260":
					return "SZ";
				case "261":
					return "YE";
				case "263":
					return "ZM";
				case "264":
					return "ZW";
				case "270":
					return "ME";
				case "271":
					return "RS";
				case "301":
					return "AQ";
				case "306":
					return "BV";
				case "315":
					return "FK";
				case "318":
					return "PF";
				case "319":
					return "TF";
				case "322":
					return "GU";
				case "324":
					return "GG";
				case "325":
					return "HM";
				case "328":
					return "JE";
				case "330":
					return "MQ";
				case "331":
					return "YT";
				case "335":
					return "NU";
				case "336":
					return "NF";
				case "339":
					return "PN";
				case "342":
					return "GS";
				case "343":
					return "SH";
				case "347":
					return "TK";
				case "352":
					return "WF";
				case "15126":
					return "IM";
				case "19618":
					return "MK";
				case "31706":
					return "MF";
				case "161832015":
					return "BL";
				case "161832256":
					return "UM";
				// Any GEOID without a case here gives "WW" rather than falling back to
				// GetCountryCode.
				default:
					return "WW";
			}
		}

		#endregion

		/// <summary>
		/// Finds the region of the given country code in the embedded mapping, then gathers the
		/// product region codes of every country in that region. The object built for a country is
		/// kept in RegionInfoObj and returned to later calls for the same country.
		/// </summary>
		public static RegionInfo GetProductRegionCodesForCountry(string country)
		{
			// The XML is reloaded only when nothing is cached or a different country is asked for.
			// The comparison is case-sensitive, so "us" and "US" each trigger a reload.
			if (RegionInfoObj == null || RegionInfoCountry != country)
			{
				try
				{
					XmlDocument xmlDoc = new XmlDocument();
					Assembly asm = Assembly.GetExecutingAssembly();
					// The mapping is read from a resource embedded in this assembly by its
					// manifest name; if that resource cannot be loaded, Load throws and the catch
					// below logs it.
					xmlDoc.Load(asm.GetManifestResourceStream("WarrantyObjectChecker.RegionCodeMappings.xml"));
					RegionInfoObj = new RegionInfo();
					// The cache fields are set before the lookups, so if a later step throws, the
					// partly filled object stays cached for this country and is returned on later
					// calls.
					RegionInfoCountry = country;
					// Selects the first Country child of the root whose Code child equals the
					// given text exactly.
					XmlNode node = xmlDoc.DocumentElement.SelectSingleNode("Country[Code='" + country + "']");
					if (node != null)
					{
						RegionInfoObj.CountryRegion = node.SelectSingleNode("Region").InnerText;
					}
					//Get all the Country codes that falls under the same region and get their Product region codes.
					if (!string.IsNullOrEmpty(RegionInfoObj.CountryRegion))
					{
						// Every Country with the same Region, the requested one included, adds ","
						// plus its RegionCodes, so two matching countries with codes A and B give
						// ",A,B".
						foreach (XmlNode countryNode in xmlDoc.DocumentElement.SelectNodes("Country[Region='" + RegionInfoObj.CountryRegion + "']"))
						{
							RegionInfoObj.ProductRegionCodes += "," + countryNode.SelectSingleNode("RegionCodes").InnerText;
						}
					}
				}
				catch (Exception ex)
				{
					// Only the message is logged, and only when debug logging is on; the method
					// still returns whatever is cached.
					if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in GetProductRegionCodesForCountry: " + ex.Message,
						DebugLog.IndentType.None);
				}
			}
			// Returns the shared cached object. If loading fails before a new object is made, this
			// is null on the first call, or the object for the previously cached country on a
			// later one.
			return RegionInfoObj;
		}
	}
}
