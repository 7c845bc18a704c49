/*
 * Reads the Feature table of an MSI package and gives each feature a size in bytes, summed from
 * the FileSize of its components' files. The constructor reads through a connector the caller has
 * opened; GetFeatureSizesBySql opens and closes the package itself and keeps only features whose
 * identifier embeds a requested GUID.
 */
using System;
using System.Collections.Generic;
using torneTec.SetupGen.Helpers.MsInstallerInterface;

namespace torneTec.SetupGen.Helpers.MsiFileAccess
{
    /// <summary>
    /// The features of an MSI package with their sizes.
    /// </summary>
    public class MsiFeatureStore
    {
        private readonly List<MsiFeature> m_Features;

        public MsiFeatureStore(MsInstallerConnector connector)
        {
            m_Features = ReadFeatures(connector);
        }

        public IEnumerable<MsiFeature> Features
        {
            get { return m_Features; }
        }

        /// <summary>
        /// Opens the package <paramref name="msiFilePath"/> and returns the size of each of its
        /// features whose GUID is in <paramref name="featureGuids"/>, keyed by the GUID as given.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, long>> GetFeatureSizesBySql(string msiFilePath, IList<string> featureGuids)
        {
            // Maps each parsed GUID back to the caller's text so result keys match the input;
            // texts that are not GUIDs are skipped, and of inputs parsing to the same GUID the
            // last one wins.
            var wanted = new Dictionary<Guid, string>();
            foreach (string featureGuid in featureGuids)
            {
                Guid guid;
                if (Guid.TryParse(featureGuid, out guid))
                {
                    wanted[guid] = featureGuid;
                }
            }

            var sizes = new List<KeyValuePair<string, long>>();
            using (var connector = new MsInstallerConnector(msiFilePath))
            {
                foreach (MsiFeature feature in ReadFeatures(connector))
                {
                    Guid guid;
                    string key;
                    // Matching is by Guid value, so braces or letter case in the input do not
                    // matter; features without an embedded GUID are left out.
                    if (MsiFeature.FeatureIdToGuid(feature.FeatureID, out guid) && wanted.TryGetValue(guid, out key))
                    {
                        sizes.Add(new KeyValuePair<string, long>(key, feature.Size));
                    }
                }
            }
            return sizes;
        }

        /// <summary>
        /// The Feature table; a feature's size is the sum of FileSize of the files of its
        /// components (FeatureComponents joined with File).
        /// </summary>
        private static List<MsiFeature> ReadFeatures(MsInstallerConnector connector)
        {
            var sizes = new Dictionary<string, long>();
            // Without a File table every feature keeps size 0; the catch also covers a missing
            // FeatureComponents table, which ReadTable reports with MsiTableNotFoundException.
            if (connector.IsTablePresent("File"))
            {
                try
                {
                    connector.ReadTable(MsiContainerConstants.FeatureComponentsTableFormat,
                        "SELECT `FeatureComponents`.`Feature_`, `File`.`FileSize` FROM `FeatureComponents`, `File` WHERE `FeatureComponents`.`Component_` = `File`.`Component_`",
                        null, record =>
                        {
                            long size;
                            // TryGetValue leaves size at 0 on a feature's first row, so the next
                            // line starts the sum as well as adding to it; files of 100 and 250
                            // bytes give 350.
                            sizes.TryGetValue(record[1], out size);
                            sizes[record[1]] = size + record.get_IntegerData(2);
                            return true;
                        });
                }
                catch (MsiTableNotFoundException)
                {
                }
            }

            var features = new List<MsiFeature>();
            connector.ReadTable(MsiContainerConstants.FeatureTableFormat, "SELECT `Feature` FROM `Feature`", null, record =>
            {
                long size;
                // A feature with no files in the join gets size 0.
                sizes.TryGetValue(record[1], out size);
                features.Add(new MsiFeature(record[1], size));
                return true;
            });
            return features;
        }
    }
}
