using System;
using WarrantyObjectChecker;

namespace Example
{
	/// <summary>
	/// Prints what LangCountry tells of this user, and the region and product region codes of the
	/// country named on the command line (the user's country when none is named).
	/// </summary>
	internal static class Program
	{
		private static void Main(string[] args)
		{
			LangCountry langCountry = new LangCountry();
			string countryCode = langCountry.GetCountryCodeForCurrentUser();
			Console.WriteLine("LangCountryCode: " + langCountry.GetLangCountryCode());
			Console.WriteLine("CountryCode: " + langCountry.GetCountryCode());
			Console.WriteLine("SID of HPSF: " + LangCountry.GetSIDValue());
			Console.WriteLine("CountryCodeForCurrentUser: " + countryCode);

			LangCountry.RegionInfo region = LangCountry.GetProductRegionCodesForCountry(args.Length > 0 ? args[0] : countryCode);
			Console.WriteLine("CountryRegion: " + region?.CountryRegion);
			Console.WriteLine("ProductRegionCodes: " + region?.ProductRegionCodes);
		}
	}
}
