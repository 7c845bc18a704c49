/*
 * Example host for the jobs of torneTec.SetupGen.MasterSetup.Core (the MasterSetup program itself is
 * not in the repository). It takes a release medium and runs the jobs in the order the library
 * implies: load and validate the medium (DVDInfo.xml is read beside this program), select every
 * product set, compute each product instance's install action against this machine's registry, write
 * the unattended Bootstrapper configuration files and print the Bootstrapper command lines.
 *
 * Usage: MasterSetupCore.Example.exe <medium folder> [<data folder>] [--targetsystem <file>]
 *   <data folder>   where the {INSTANCEGUID}_config.xml files go (default: the session's target folder)
 *   --targetsystem  the target system facts (DsTargetSystemInformations, DataContract XML) to use
 *                   instead of asking this machine; needed where Windows' program folders do not exist
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using NLog;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.MasterSetup.Core.Entities;
using torneTec.SetupGen.MasterSetup.Core.Enums;
using torneTec.SetupGen.MasterSetup.Core.Serialization;
using Tornetec.SetupGen.Logging;
using Logger = Tornetec.SetupGen.Logging.Logger;

namespace MasterSetupCore.Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // The --targetsystem option and its value are taken out before the positional
            // arguments are read, so the option can stand anywhere; for example "med
            // --targetsystem t.xml data" leaves ["med", "data"]. If --targetsystem is the last
            // argument, with no value after it, it stays in the list and counts as a positional
            // argument.
            List<string> arguments = args.ToList();
            int index = arguments.IndexOf("--targetsystem");
            string targetSystemFile = null;
            if (index >= 0 && index + 1 < arguments.Count)
            {
                targetSystemFile = arguments[index + 1];
                arguments.RemoveRange(index, 2);
            }

            // Exit codes: 2 for a usage error, 1 for any failure, 0 for success.
            if (arguments.Count < 1)
            {
                Console.Error.WriteLine("Usage: MasterSetupCore.Example.exe <medium folder> [<data folder>] [--targetsystem <file>]");
                return 2;
            }

            // The logger is set up before anything that may log. Only warnings and above reach the
            // console.
            Logger.Instance.Init(Modes.Console, null, "torneTec_MasterSetup", null, LogLevel.Warn);
            try
            {
                // 1. load and validate the medium
                DsBasicInformation.InitialDvdRoot = Path.GetFullPath(arguments[0]);
                if (targetSystemFile != null)
                {
                    // This replaces the target system instance before the install session is
                    // created, and InitialDvdRoot is set before that too. Keep this order if these
                    // lines are moved.
                    DsTargetSystemInformations.Instance = DsEntitySerialization.DeSerializeEntity<DsTargetSystemInformations>(targetSystemFile);
                }

                DsInstallSession session = new DsInstallSession();
                DsReleaseDvdConfig config = session.DsReleaseDvd.DsReleaseDvDConfig;
                DsBasicInformation.DvdArpNameConverted = config.DVDARPName;
                Console.WriteLine("Medium {0} ({1} {2}), {3} product(s), DVDInfo.xml from {4}", config.DvdId, config.DvdReleaseName, config.DVDVersion,
                    session.DsReleaseDvd.DsProductSetupsOnDvd.Count, session.DsReleaseDvd.DvdConfigFile);

                foreach (KeyValuePair<Guid, DsProduct> product in session.DsReleaseDvd.DsProductSetupsOnDvd)
                {
                    // Each product on the medium gets one user input entry. Its DSTARGETDIR is the
                    // default base folder combined with the default target folder; Path.Combine
                    // returns the second part alone when that part is rooted.
                    DsUserInputProduct input = new DsUserInputProduct { MainProductCode = product.Key };
                    input.DsBootStrapperProperties["DSTARGETDIR"] = Path.Combine(product.Value.SetupInfoXml.DefaultTargetBaseDir, product.Value.SetupInfoXml.DefaultTargetDir);
                    session.DsUserInputProducts.Add(input);
                }

                // 2. select the first instance of every product set (an installed one stays selected)
                Dictionary<Guid, DsBootStrapperSession> bsSessions = new Dictionary<Guid, DsBootStrapperSession>();
                foreach (DsProductSet set in config.DsSelection.DsProductSetDefinitions)
                {
                    // First() throws when a set has no instances. The outer catch then ends the
                    // run with exit code 1.
                    DsProductSetInstance instance = set.DsProductSetInstances.First();
                    // An instance counts as installed when the ARP key exists for any of its
                    // features' transformed codes, written in braced uppercase form. Such an
                    // instance is marked before SetSelectionState runs.
                    if (instance.DsProductFeatures.Any(f => new ArpMainEntry(f.TransformedMpc.ToString("B").ToUpper()).RegKeyExists))
                    {
                        instance.SelectionState = SelectionStateEnum.InstalledAndNotSelected;
                    }

                    instance.UiActionState = InstallationActionStateEnum.Install;
                    instance.SetSelectionState(instance, false, false);

                    foreach (DsProductFeature feature in instance.DsProductFeatures)
                    {
                        // Bootstrapper sessions are keyed by TransformedMpc, so features that
                        // share an instance GUID share one session. The first of those features
                        // supplies the product data.
                        if (!bsSessions.TryGetValue(feature.TransformedMpc, out DsBootStrapperSession bs))
                        {
                            // The indexer throws KeyNotFoundException when the feature's product
                            // is not on the medium, which ends the run with exit code 1.
                            DsProduct product = session.DsReleaseDvd.DsProductSetupsOnDvd[feature.MainProductCode];
                            bs = new DsBootStrapperSession
                            {
                                MainProductCode = feature.MainProductCode,
                                InstanceId = feature.InstanceId,
                                InstanceGuid = feature.TransformedMpc,
                                NotOnMedia = !product.IsOnMediaDvd,
                                IsGrSetup = product.SetupInfoXml.SetupKind == SetupKindEnum.GR,
                                MsiProductCode = product.MsiProductCode,
                                MsiProductVersion = product.MsiProductVersion,
                                MediaLocationMsi = product.FirstMsiFile?.MsiFileName ?? string.Empty,
                                CpForcetargetDir = product.CpForceTargetDir
                            };
                            bsSessions.Add(feature.TransformedMpc, bs);
                            session.DsBootStrapperSessions.Add(bs);
                        }

                        // This is an indexer assignment, so a second feature with the same path
                        // replaces the first one instead of throwing.
                        bs.SetupFeatures[feature.FeaturePath] = feature;
                    }
                }

                // 3. install actions, 4. unattended files, 5. Bootstrapper command lines
                string dataDir = arguments.Count > 1 ? Path.GetFullPath(arguments[1]) : session.MasterSetupTargetDir;
                foreach (DsBootStrapperSession bs in session.DsBootStrapperSessions)
                {
                    // Both refreshes, the one with true first and then the one without, run before
                    // BsInstallAction is read below.
                    bs.RefreshInstallAction(true);
                    bs.RefreshInstallAction();
                    Console.WriteLine("{0} instance {1}: {2}", bs.InstanceGuid.ToString("B").ToUpper(), bs.InstanceId, bs.BsInstallAction);
                    // A failed write stops the whole run with exit code 1. Later sessions are not
                    // processed, and files already written stay in place.
                    if (!bs.WriteBsConfigFile(session.DsUserInputProducts, session.DsReleaseDvd, dataDir))
                    {
                        return 1;
                    }

                    DsProduct product = session.DsReleaseDvd.DsProductSetupsOnDvd[bs.MainProductCode];
                    // This is null for an instance that is not installed. It is passed on
                    // unchanged to the modify, repair and uninstall generators.
                    string uninstallString = GetUninstallString(bs.InstanceGuid);
                    switch (bs.BsInstallAction)
                    {
                        case BsInstallActionEnum.Install:
                            product.GenerateBootStrapperArgumentLineInstall();
                            break;
                        case BsInstallActionEnum.Modify:
                            product.GenerateBootStrapperArgumentLineModify(uninstallString, bs.InstanceGuid);
                            break;
                        case BsInstallActionEnum.Repair:
                            product.GenerateBootStrapperArgumentLineRepair(uninstallString, bs.InstanceGuid);
                            break;
                        case BsInstallActionEnum.Uninstall:
                            product.GenerateBootStrapperArgumentLineUninstall(uninstallString);
                            break;
                        default:
                            // Any other action gets no command line, and continue skips the
                            // printing for that session.
                            continue;
                    }

                    // These two properties hold what the Generate call above just produced for
                    // this action.
                    Console.WriteLine("  program:   {0}{1}  arguments: {2}", product.ProductDvdBsFullName, Environment.NewLine, product.ProductDvdBootStrapperArgs);
                }

                return 0;
            }
            catch (Exception e)
            {
                // Only the exception message is printed; the stack trace is not shown.
                Console.Error.WriteLine("Failed: " + e.Message);
                return 1;
            }
        }

        /// <summary>
        /// The Bootstrapper command line the instance's ARP entry holds; null if not installed.
        /// </summary>
        private static string GetUninstallString(Guid instanceGuid)
        {
            // The key is the uninstall key path plus the instance GUID in braced uppercase form.
            // OpenSubKey returns null for a missing key, which the null-conditional below handles.
            // A value that is not a string also yields null through the as cast.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ArpEntry.UninstallKeyPath + "\\" + instanceGuid.ToString("B").ToUpper()))
            {
                return key?.GetValue("UninstallString") as string;
            }
        }
    }
}
