/*
 * Treats two DllAssemblyManifest instances as equal when the six identity fields from AsIdenity,
 * joined into one string, match exactly; GetHashCode hashes that same string so equal items share
 * a hash.
 */
namespace Tornetec.Regfree.Utilities
{
	using System.Collections.Generic;

	/// <summary>
	/// 	Compares two instances of <see cref="DllAssemblyManifest" /> by their assembly identity.
	/// </summary>
	internal class DependencyComparer : IEqualityComparer<DllAssemblyManifest>
	{
		public bool Equals(DllAssemblyManifest x, DllAssemblyManifest y)
		{
			var firstIdentity = GetIdentity(x);
			var secondIdentity = GetIdentity(y);
			return string.CompareOrdinal(firstIdentity, secondIdentity) == 0;
		}

		public int GetHashCode(DllAssemblyManifest obj)
		{
			return GetIdentity(obj).GetHashCode();
		}

		private string GetIdentity(DllAssemblyManifest dependency)
		{
			var identity = dependency.AsIdenity;
			// Null fields format as empty text, and the ordinal comparison is case-sensitive, so
			// "x86" and "X86" differ.
			return string.Format(
				"{0};{1};{2};{3};{4};{5}",
				identity.name,
				identity.processorArchitecture,
				identity.version,
				identity.publicKeyToken,
				identity.type,
				identity.language);
		}
	}
}
