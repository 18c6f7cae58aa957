/*
 * Tests LangCountry's country and language codes from LANG, the user's nation from the registry
 * hive of the HPSF process's owner, the SID lookup by process id, and the region tables.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace WarrantyObjectChecker.Tests
{
	public class LangCountryTests
	{
		public LangCountryTests()
		{
			TestRegistry.Use();
			// LC_ALL would override LANG, so it is cleared and LANG is set to German for every
			// test.
			Environment.SetEnvironmentVariable("LC_ALL", null);
			Environment.SetEnvironmentVariable("LANG", "de_DE.UTF-8");
		}

		/// <summary>
		/// Starts a copy of the system's sleep program named HPSF.
		/// </summary>
		private static Process StartHPSF()
		{
			string folder = Path.Combine(Path.GetTempPath(), "WarrantyObjectChecker.Tests.HPSF");
			string program = Path.Combine(folder, "HPSF");
			// The copy is made once and reused by later tests.
			if (!File.Exists(program))
			{
				Directory.CreateDirectory(folder);
				File.Copy("/bin/sleep", program);
			}
			return Process.Start(program, "60");
		}

		[Fact]
		public void LangCountryAndCountryCodeFollowTheUsersLocation()
		{
			LangCountry langCountry = new LangCountry();

			Assert.Equal("de-de", langCountry.GetLangCountryCode());
			Assert.Equal("DE", langCountry.GetCountryCode());

			Environment.SetEnvironmentVariable("LANG", "C");
			// A locale without a country, such as C, gives WW.
			Assert.Equal("WW", new LangCountry().GetCountryCode());
		}

		[Fact]
		public void CountryCodeForCurrentUserMapsTheNationInTheHPSFUsersHive()
		{
			using (Process hpsf = StartHPSF())
			{
				try
				{
					// The geo key sits under the hive named by the SID of the running HPSF
					// process.
					string geo = LangCountry.GetSIDValue() + @"\Control Panel\International\geo";
					LangCountry langCountry = new LangCountry();

					Registry.Users.CreateSubKey(geo).SetValue("Nation", "244");
					Assert.Equal("US", langCountry.GetCountryCodeForCurrentUser());

					Registry.Users.CreateSubKey(geo).SetValue("Nation", "999999");
					Assert.Equal("WW", langCountry.GetCountryCodeForCurrentUser());

					// With the geo key gone, the code falls back to the LANG country, DE.
					Registry.Users.DeleteSubKeyTree(geo);
					Assert.Equal("DE", langCountry.GetCountryCodeForCurrentUser());
				}
				finally
				{
					hpsf.Kill();
				}
			}
		}

		[Fact]
		public void GetSidFromPidGivesTheOwnersSid()
		{
			int ended;
			using (Process hpsf = StartHPSF())
			{
				try
				{
					string sid = LangCountry.GetSidFromPid(hpsf.Id);
					Assert.StartsWith("S-1-", sid);
					Assert.Equal(sid, LangCountry.GetSIDValue());
				}
				finally
				{
					hpsf.Kill();
					// Waiting for exit makes sure the id no longer names a live process before it
					// is checked below.
					hpsf.WaitForExit();
				}
				ended = hpsf.Id;
			}

			Assert.Throws<ArgumentException>(() => LangCountry.GetSidFromPid(ended));
		}

		[Fact]
		public void ProductRegionCodesAreThoseOfEveryCountryInTheRegion()
		{
			LangCountry.RegionInfo region = LangCountry.GetProductRegionCodesForCountry("FR");

			Assert.Equal("EMEA", region.CountryRegion);
			// The codes come as one string with a comma before each.
			Assert.Equal(",ABD,ABF,ABU,ABZ,ABE,ABH", region.ProductRegionCodes);

			region = LangCountry.GetProductRegionCodesForCountry("JP");
			Assert.Equal("APJ", region.CountryRegion);
			Assert.Equal(",ABJ,AB2,ABG,ACJ", region.ProductRegionCodes);
		}
	}
}
