/*
 * The installation set info of a target folder, InstallationSet\Info\InstallationSetInstance.xml:
 *   <InstallationSetInstance>
 *     <GlobalResource ShortBootstrapperName="..." Version="..." />
 *     <Products><Product UniqueName="..." Version="..." Installed="1" /></Products>
 *   </InstallationSetInstance>
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using torneTec.SetupGen.Bootstrapper.DataStores;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.ExternalResources
{
    public class InstallationSetInstance
    {
        /// <summary>
        /// The info file of the installation in DSTARGETDIR.
        /// </summary>
        internal static string DefaultFile
        {
            get { return Path.Combine(Globals.Properties.GetProperty("DSTARGETDIR") ?? string.Empty, "InstallationSet", "Info", "InstallationSetInstance.xml"); }
        }

        /// <summary>
        /// Sets the version of the global resource (the one named shortBsName, or the only one)
        /// in a predefined info file.
        /// </summary>
        public void AlterPredefinedInstallationSetInfoGlobalResource(string file, string shortBsName, string version)
        {
            XDocument doc = XDocument.Load(file);
            XElement resource = doc.Root.Elements("GlobalResource")
                                   .FirstOrDefault(r => string.IsNullOrEmpty(shortBsName) || shortBsName.Equals((string)r.Attribute("ShortBootstrapperName"), StringComparison.OrdinalIgnoreCase));
            if (resource == null)
            {
                resource = new XElement("GlobalResource", new XAttribute("ShortBootstrapperName", shortBsName));
                doc.Root.AddFirst(resource);
            }
            resource.SetAttributeValue("Version", version);
            doc.Save(file);
            Logger.Instance.LogInfoMessage("Global resource <{0}> of <{1}>: version {2}.", shortBsName, file, version);
        }

        /// <summary>
        /// Marks the product uniqueName installed or not. False when the file has no such product.
        /// </summary>
        public bool SetProductInstalledFlagISIxml(string file, string uniqueName, bool installed)
        {
            XDocument doc = XDocument.Load(file);
            XElement product = FindProduct(doc, uniqueName);
            if (product == null)
            {
                Logger.Instance.LogErrorMessage("No product <{0}> in <{1}>.", uniqueName, file);
                return false;
            }
            product.SetAttributeValue("Installed", installed ? "1" : "0");
            doc.Save(file);
            return true;
        }

        internal static XElement FindProduct(XDocument doc, string uniqueName)
        {
            return doc.Root.Elements("Products").Elements("Product")
                      .FirstOrDefault(p => uniqueName.Equals((string)p.Attribute("UniqueName"), StringComparison.OrdinalIgnoreCase));
        }
    }
}
