/*
 * Pairs a checked value with the entries found for it; Results returns a fresh array copy each
 * call.
 */
namespace Tornetec.Regfree.Utilities
{
	using System.Collections.Generic;

	internal class EntryMapping
	{
		private readonly List<string> entries;

		public EntryMapping(string newValue, List<string> newEntries)
		{
			CheckedValue = newValue;
			entries = newEntries;
		}

		public string CheckedValue { get; }

		public string[] Results
		{
			get { return entries.ToArray(); }
		}
	}
}
