/*
 * The general internal actions: folders, files, zip archives, shortcuts, EULA files, the
 * installation set entries of the packages, ARP values, registry keys and the firewall rule of a
 * program. Relative file names are taken from the media (MsiSearchPath).
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Bootstrapper.ExternalResources;
using torneTec.SetupGen.Helpers;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    public class General
    {
        /// <summary>
        /// Windows keeps firewall rules as values of this key, one rule string per value.
        /// </summary>
        internal const string FirewallRulesKey = @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\FirewallRules";

        /// <summary>
        /// Allows incoming connections of a program.
        /// </summary>
        public void ConfigureFirewall(string exe, string entryName, string description)
        {
            using (RegistryKey rules = Registry.LocalMachine.CreateSubKey(FirewallRulesKey))
            {
                rules.SetValue(entryName, "v2.10|Action=Allow|Active=TRUE|Dir=In|App=" + exe + "|Name=" + entryName + "|Desc=" + description + "|", RegistryValueKind.String);
            }
            Logger.Instance.LogInfoMessage("Firewall rule <{0}> for <{1}>.", entryName, exe);
        }

        public void CreateDirectory(string folder)
        {
            Directory.CreateDirectory(folder);
        }

        public void DeleteDirectory(string folder)
        {
            if (Directory.Exists(folder))
            {
                Filesystem.DeleteDirectoryRecursive(new DirectoryInfo(folder));
            }
        }

        /// <summary>
        /// The initial configuration folder must be writable for every user.
        /// </summary>
        public void CreateInitialConfigDir(string folder)
        {
            Directory.CreateDirectory(folder);
            Filesystem.SetFolderPermissionsEveryoneModify(folder);
        }

        public void DeleteInitialConfigDir(string folder)
        {
            DeleteDirectory(folder);
        }

        /// <summary>
        /// The installation set entries are kept (SetInstallationSet) when DSTARGETDIR holds an
        /// installation set info file.
        /// </summary>
        public void CheckInstallationSetInstance()
        {
            bool exists = File.Exists(InstallationSetInstance.DefaultFile);
            Logger.Instance.LogInfoMessage("Installation set info <{0}> exists: {1}", InstallationSetInstance.DefaultFile, exists);
            Globals.Properties.AddProperty("_BsConfigureInstallationSetInstance", exists ? "1" : "0");
        }

        /// <summary>
        /// Deletes the shortcut in the program menu folder menuFolder, and the folder when it is
        /// empty then.
        /// </summary>
        public void RemoveMaintenanceShortcut(string name, string menuFolder)
        {
            string folder = Path.Combine(Globals.Properties.GetProperty("ProgramMenuFolder") ?? string.Empty, menuFolder);
            DeleteFile(Path.Combine(folder, name.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase) ? name : name + ".lnk"));
            if (Directory.Exists(folder) && Directory.GetFileSystemEntries(folder).Length == 0)
            {
                Directory.Delete(folder);
            }
        }

        /// <summary>
        /// Removes the folders the uninstall left empty in DSTARGETDIR.
        /// </summary>
        public void CleanupTargetdirOnUninstall()
        {
            string targetDir = Globals.Properties.GetProperty("DSTARGETDIR");
            if (!string.IsNullOrEmpty(targetDir) && Directory.Exists(targetDir))
            {
                Filesystem.DeleteEmptyDirectoryRecursive(targetDir);
            }
        }

        /// <summary>
        /// Copies the EULA files of the media (MsiSearchPath\EULA) to the folder.
        /// </summary>
        public void CopyStandardEULAFiles(string folder)
        {
            Directory.CreateDirectory(folder);
            foreach (string eula in Directory.GetFiles(MediaFile("EULA")))
            {
                File.Copy(eula, Path.Combine(folder, Path.GetFileName(eula)), true);
            }
        }

        /// <summary>
        /// Copies one EULA file (relative: from MsiSearchPath\EULA) to the folder and links it in
        /// the program menu (shortcut relative to ProgramMenuFolder).
        /// </summary>
        public void CopyEULAFile(string file, string folder, string shortcut, string description)
        {
            string source = Path.IsPathRooted(file) ? file : Path.Combine(MediaFile("EULA"), file);
            string target = Path.Combine(folder, Path.GetFileName(source));
            Directory.CreateDirectory(folder);
            File.Copy(source, target, true);
            string link = Path.IsPathRooted(shortcut) ? shortcut : Path.Combine(Globals.Properties.GetProperty("ProgramMenuFolder") ?? string.Empty, shortcut);
            Directory.CreateDirectory(Path.GetDirectoryName(link));
            ShellLink shellLink = new ShellLink();
            shellLink.Target = target;
            shellLink.Description = description;
            shellLink.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;
            shellLink.Save(link);
        }

        /// <summary>
        /// packageStates: {package name, install state (VariablePattern.ReplaceFeatureInstallState)}.
        /// Mapping.xml names the installation set product of a package:
        /// &lt;Mapping&gt;&lt;Package Name="..." UniqueName="..." Archive="..." /&gt;&lt;/Mapping&gt;.
        /// Installed (1, 2) and not installed (0, 3) packages mark their products so; a product
        /// missing from the installation set fails the action.
        /// </summary>
        public void SetInstallationSet(string[][] packageStates, string mappingXmlPath)
        {
            XDocument mapping = XDocument.Load(mappingXmlPath);
            var isi = new InstallationSetInstance();
            foreach (string[] packageState in packageStates)
            {
                foreach (XElement package in MappedPackages(mapping, packageState[0]))
                {
                    string uniqueName = (string)package.Attribute("UniqueName");
                    if (!isi.SetProductInstalledFlagISIxml(InstallationSetInstance.DefaultFile, uniqueName, "1" == packageState[1] || "2" == packageState[1]))
                    {
                        throw new InvalidOperationException("Failed updating install flag for: " + uniqueName + "!");
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the decrypted archives (Mapping.xml, attribute Archive, relative to DSTARGETDIR)
        /// of the packages.
        /// </summary>
        public void DeleteDecryptedArchives(string[] packageNames, string mappingXmlPath)
        {
            XDocument mapping = XDocument.Load(mappingXmlPath);
            foreach (string packageName in packageNames)
            {
                foreach (XElement package in MappedPackages(mapping, packageName).Where(p => p.Attribute("Archive") != null))
                {
                    DeleteFile(Path.Combine(Globals.Properties.GetProperty("DSTARGETDIR"), (string)package.Attribute("Archive")));
                }
            }
        }

        /// <summary>
        /// Deletes a value of this product's ARP entry.
        /// </summary>
        public void DeleteARPValue(string valueName)
        {
            using (RegistryKey arp = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + Globals.Properties.GetProperty("MAINPRODUCTCODE"), true))
            {
                if (arp != null)
                {
                    arp.DeleteValue(valueName, false);
                }
            }
        }

        public void DeleteFile(string file)
        {
            if (File.Exists(file))
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
                Logger.Instance.LogInfoMessage("Deleted <{0}>.", file);
            }
        }

        public void ExtractZipFile(string zipFile, string target)
        {
            using (ZipArchive archive = ZipFile.OpenRead(Path.IsPathRooted(zipFile) ? zipFile : MediaFile(zipFile)))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string destination = Path.Combine(target, entry.FullName);
                    if (entry.FullName.EndsWith("/"))
                    {
                        Directory.CreateDirectory(destination);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    entry.ExtractToFile(destination, true);
                }
            }
        }

        /// <summary>
        /// Deletes the files with the extension (e.g. ".pyc" or "pyc") in DSTARGETDIR and below.
        /// </summary>
        public void CleanupFilesInTargetDir(string extension)
        {
            string targetDir = Globals.Properties.GetProperty("DSTARGETDIR");
            if (string.IsNullOrEmpty(targetDir) || !Directory.Exists(targetDir))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(targetDir, "*." + extension.TrimStart('*', '.'), SearchOption.AllDirectories))
            {
                DeleteFile(file);
            }
        }

        /// <summary>
        /// Deletes HKLM\basekey\key unless it has sub keys.
        /// </summary>
        public void DeleteHKLMRegKeyWithoutSubkeys(string baseKey, string key, bool is64bit)
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, is64bit ? RegistryView.Registry64 : RegistryView.Default))
            using (RegistryKey parent = hklm.OpenSubKey(baseKey, true))
            {
                using (RegistryKey subKey = parent == null ? null : parent.OpenSubKey(key))
                {
                    if (subKey == null || subKey.SubKeyCount > 0)
                    {
                        Logger.Instance.LogInfoMessage("Registry key <{0}\\{1}> not deleted (missing or has sub keys).", baseKey, key);
                        return;
                    }
                }
                parent.DeleteSubKey(key, false);
            }
        }

        private static string MediaFile(string name)
        {
            return Path.Combine(Globals.Properties.GetProperty("MsiSearchPath") ?? string.Empty, name);
        }

        private static System.Collections.Generic.IEnumerable<XElement> MappedPackages(XDocument mapping, string packageName)
        {
            return mapping.Root.Elements("Package").Where(p => packageName.Equals((string)p.Attribute("Name"), StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }
}
