using System.Net;

namespace IXVEVO.SupportFramework.Common.Utilities
{
	public static class SslProtocolUtil
	{
		/// <summary>
		/// Adds TLS 1.2 to the protocols ServicePointManager offers.
		/// </summary>
		public static void SetSecurityProtocol()
		{
			ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
		}
	}
}
