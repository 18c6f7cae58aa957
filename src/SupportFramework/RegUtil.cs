using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common.Utilities
{
	public static class RegUtil
	{
		/// <summary>
		/// The value as text, or defaultValue when the key is null or the value is absent.
		/// </summary>
		public static string GetValueAsString(RegistryKey key, string name, string defaultValue)
		{
			object value = key == null ? null : key.GetValue(name);
			return value == null ? defaultValue : value.ToString();
		}
	}
}
