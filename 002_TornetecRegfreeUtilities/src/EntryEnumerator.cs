/*
 * Wraps a dictionary enumerator and turns each key and its list into an EntryMapping; Reset does
 * nothing, so an instance can be walked only once.
 */
namespace Tornetec.Regfree.Utilities
{
	using System.Collections;
	using System.Collections.Generic;

	internal class EntryEnumerator : IEnumerator<EntryMapping>
	{
		private Dictionary<string, List<string>>.Enumerator enumerator;

		public EntryEnumerator(Dictionary<string, List<string>> usedMapping)
		{
			enumerator = usedMapping.GetEnumerator();
		}

		public EntryMapping Current {
			get
			{
				var currentMapping = enumerator.Current;
				// Each read builds a new EntryMapping that shares the dictionary's list.
				return new EntryMapping(currentMapping.Key, currentMapping.Value);
			}
		}

		object IEnumerator.Current
		{
			get { return Current; }
		}

		public bool MoveNext()
		{
			return enumerator.MoveNext();
		}

		public void Reset()
		{
		}

		public void Dispose()
		{
			enumerator.Dispose();
		}
	}
}
