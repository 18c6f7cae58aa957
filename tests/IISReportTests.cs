/*
 * Checks IISReport against a temp registry and a local listener: that PostIISLog sends nothing,
 * and where GetWarrantyData and UUID read their values.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Xunit;

namespace WarrantyObjectChecker.Tests
{
	public class IISReportTests
	{
		const string ActiveSupport = @"Software\IXVEVO\HPActiveSupport";

		/// <summary>
		/// xUnit makes a new instance per test, so each test starts with the registry redirected
		/// and without the HPActiveSupport key.
		/// </summary>
		public IISReportTests()
		{
			TestRegistry.Use();
			Registry.LocalMachine.DeleteSubKeyTree(ActiveSupport, false);
		}

		[Fact]
		public void PostIISLogSendsNothingAfterItsCutoff()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// The default proxy is process-wide, so it is saved here and restored in finally.
			IWebProxy proxy = WebRequest.DefaultWebProxy;
			try
			{
				// Routing requests through the listener makes any attempt to post show up as a
				// pending connection.
				WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
				IISReport.PostIISLog();
				Assert.False(listener.Pending());
			}
			finally
			{
				WebRequest.DefaultWebProxy = proxy;
				listener.Stop();
			}
		}

		[Fact]
		public void GetWarrantyDataReadsTheWarrantyKeyOrASerialNumbersSubkey()
		{
			// Without a Warranty key the result is empty, while a missing value or serial-number
			// subkey below it gives null.
			Assert.Equal("", IISReport.GetWarrantyData("WED"));

			using (RegistryKey warranty = Registry.LocalMachine.CreateSubKey(ActiveSupport + @"\HPSF\Warranty"))
			{
				warranty.SetValue("WED", "2021-05-01");
				warranty.CreateSubKey("5CG1234XYZ").SetValue("WED", "2023-01-31");
			}

			Assert.Equal("2021-05-01", IISReport.GetWarrantyData("WED"));
			Assert.Equal("2023-01-31", IISReport.GetWarrantyData("WED", "5CG1234XYZ"));
			Assert.Null(IISReport.GetWarrantyData("CED"));
			Assert.Null(IISReport.GetWarrantyData("WED", "OTHER"));
		}

		[Fact]
		public void UUIDReadsTheSystemPropertiesKeyThatTheSupportVersionPicks()
		{
			Registry.LocalMachine.CreateSubKey(@"Software\IXVEVO\System Properties").SetValue("UUID", "new-uuid");
			Registry.LocalMachine.CreateSubKey(@"Software\MellaDor\System Properties").SetValue("UUID", "old-uuid");
			RegistryKey activeSupport = Registry.LocalMachine.CreateSubKey(ActiveSupport);

			// Version 9.2.1 picks the IXVEVO key and 8.7 the MellaDor one.
			activeSupport.SetValue("Version", "9.2.1");
			Assert.Equal("new-uuid", IISReport.UUID);

			activeSupport.SetValue("Version", "8.7");
			Assert.Equal("old-uuid", IISReport.UUID);
		}
	}
}
