using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WarrantyObjectChecker.Tests
{
	/// <summary>
	/// Points Mono's registry at a temp folder before any test reads it, never at the machine's own.
	/// </summary>
	internal static class TestRegistry
	{
		static TestRegistry()
		{
			string folder = Path.Combine(Path.GetTempPath(), "WarrantyObjectChecker.Tests.Registry");
			if (Directory.Exists(folder))
				Directory.Delete(folder, true);
			Directory.CreateDirectory(folder);
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", folder);
		}

		internal static void Use() { }
	}
}
