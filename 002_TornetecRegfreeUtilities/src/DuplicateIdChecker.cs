/*
 * Collects items under keys through Add and reports every key holding more than one item.
 * CheckDoubleEntries rebuilds duplicatesMapping from duplicateResults; CheckResult and enumeration
 * call it first, so they reflect all earlier Add calls. Content lists every key, duplicated or
 * not.
 */
namespace Tornetec.Regfree.Utilities
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using Properties;

	internal class DuplicateIdChecker : IEnumerable<EntryMapping>
	{
		private readonly Dictionary<string, List<string>> duplicateResults = new Dictionary<string, List<string>>();
		private Dictionary<string, List<string>> duplicatesMapping = new Dictionary<string, List<string>>();


		public DuplicateIdChecker(string name)
		{
		    LineEnding = Environment.NewLine;
		    Name = name;
		}

		public string Name { get; }

		public string LineEnding { get; set; }

		public bool HasInconsistency { get; private set; }

		public string CheckResult
		{
			get
			{
			    if (HasInconsistency)
			    {
			        // Rebuilt on each read so entries added since the last report are included.
			        CheckDoubleEntries();
			        var result = new StringBuilder();

			        result.AppendFormat(Resources.DuplicatesCheckResultHeader, Name, LineEnding);
					foreach (var key in duplicatesMapping)
			        {
						result.AppendFormat(Resources.DuplicatesCheckResultLine, key.Key, LineEnding);
						foreach (var item in key.Value)
					    {
				        result.AppendFormat(Resources.DuplicatesCheckResultLineEnding, item, LineEnding);
			        }
			        }

			        return result.ToString();
			    }

			    return string.Empty;
			}
		}

		public string Content
		{
			get
			{
				var result = new StringBuilder();

				result.AppendFormat(Resources.DuplicateIdCheckContentHeader, Name, LineEnding);

				var ids = new List<string>(duplicateResults.Keys);
				ids.Sort();

				// Keys are sorted for stable output; each line holds the key followed by the bare
				// file names of its items.
				foreach (var idEntry in ids)
				{
					result.AppendFormat(Resources.DuplicateIdCheckContentId, idEntry);
					foreach (var resultEntry in duplicateResults[idEntry])
					{
						var currentFile = new FileInfo(resultEntry);
						result.Append(currentFile.Name);
					}

					result.Append(LineEnding);
				}

				return result.ToString();
			}
		}

		/// <summary>
		/// Null keys are ignored. Example: Add("A", "x.dll") then Add("A", "y.dll") gives key A two
		/// entries and sets HasInconsistency.
		/// </summary>
		public void Add(string key, string item)
        {
            if (key != null)
            {
                if (!duplicateResults.ContainsKey(key))
                {
                    duplicateResults.Add(key, new List<string>());
                }

                duplicateResults[key].Add(item);

                if (!HasInconsistency)
                {
                    // Latches: once true it stays true, because this check is skipped afterwards.
                    HasInconsistency = duplicateResults[key].Count > 1;
                }
            }
        }

        public IEnumerator<EntryMapping> GetEnumerator()
        {
			CheckDoubleEntries();
			return new EntryEnumerator(duplicatesMapping);
        }

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private void CheckDoubleEntries()
		{
			// Without an inconsistency duplicatesMapping keeps its last contents, which start
			// empty, so enumeration then yields nothing.
			if (HasInconsistency)
			{
				duplicatesMapping = new Dictionary<string, List<string>>();

				foreach (var duplicate in duplicateResults)
				{
				    // A list is created only together with its first item, so any count other than
				    // one means two or more.
				    if (duplicate.Value.Count != 1)
				    {
				        if (!duplicatesMapping.ContainsKey(duplicate.Key))
				        {
				            duplicatesMapping[duplicate.Key] = new List<string>();
				        }

				        foreach (var item in duplicate.Value)
				        {
				            duplicatesMapping[duplicate.Key].Add(item);
				        }
				    }
				}
			}
		}
	}
}
