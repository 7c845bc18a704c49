/*
 * The product entries of the installation set info (see InstallationSetInstance) of DSTARGETDIR.
 * Creating an instance from action arguments (-un, -ver) writes the entry of this product.
 */
using System;
using System.IO;
using System.Xml.Linq;
using torneTec.SetupGen.Bootstrapper.DataStores;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.ExternalResources
{
    public class InstallationSetInstanceProductException : Exception
    {
        public InstallationSetInstanceProductException(string message) : base(message) { }
        public InstallationSetInstanceProductException(string message, Exception inner) : base(message, inner) { }
    }

    public class InstallationSetInstanceProduct
    {
        public InstallationSetInstanceProduct()
        {
        }

        /// <summary>
        /// Creates (or renews) the entry -un with the version -ver (default: ProductVersion).
        /// </summary>
        public InstallationSetInstanceProduct(string args)
        {
            // The argument string is split at ';' and each piece is read as "-key value". For
            // example, "-un X;-ver 2.1" yields un = X and ver = 2.1.
            CmdArgParser argParser = new CmdArgParser((args ?? string.Empty).Split(';'));
            // argParser["un"] is null when -un is absent, and its [0] is null when -un is given
            // without a value. Both cases end here, before any file is touched.
            if (null == argParser["un"] || null == argParser["un"][0])
            {
                throw new InstallationSetInstanceProductException("Missing parameter un for unique name.");
            }
            // If -ver is absent or has no value, the version falls back to the ProductVersion
            // property.
            string version = null == argParser["ver"] || null == argParser["ver"][0] ? Globals.Properties.GetProperty("ProductVersion") : argParser["ver"][0];
            // With create set to true, the constructor adds the entry when the file lacks it. It
            // also creates the file when none exists.
            Update(argParser["un"][0], true, (doc, product) =>
            {
                product.SetAttributeValue("Version", version);
                product.SetAttributeValue("Installed", "1");
            });
        }

        /// <summary>
        /// Renews the entry uniqueName with the running product's version, as installed.
        /// </summary>
        public void ChangeProductEntry(string uniqueName)
        {
            // With create set to false, a missing entry makes Update throw instead of adding one.
            Update(uniqueName, false, (doc, product) =>
            {
                product.SetAttributeValue("Version", Globals.Properties.GetProperty("ProductVersion"));
                product.SetAttributeValue("Installed", "1");
            });
        }

        public void RemoveProductEntry(string uniqueName)
        {
            // Only the Product element is removed. The Products element stays in the saved file,
            // even when it is left empty.
            Update(uniqueName, false, (doc, product) => product.Remove());
        }

        /// <summary>
        /// All three public operations share this load, find, change and save sequence. Only the
        /// change delegate and the create flag differ between them.
        /// </summary>
        private static void Update(string uniqueName, bool create, Action<XDocument, XElement> change)
        {
            string file = InstallationSetInstance.DefaultFile;
            try
            {
                // When there is no file yet, the document starts as an empty root element. Nothing
                // is written until the change delegate has run.
                XDocument doc = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("InstallationSetInstance"));
                XElement product = InstallationSetInstance.FindProduct(doc, uniqueName);
                if (product == null)
                {
                    if (!create)
                    {
                        throw new InstallationSetInstanceProductException("No product entry <" + uniqueName + "> in <" + file + ">.");
                    }
                    // The Products container is created together with the first product added to
                    // it.
                    XElement products = doc.Root.Element("Products");
                    if (products == null)
                    {
                        products = new XElement("Products");
                        doc.Root.Add(products);
                    }
                    product = new XElement("Product", new XAttribute("UniqueName", uniqueName));
                    products.Add(product);
                }
                change(doc, product);
                // The Info folder may not exist yet when the file is new. Save would fail without
                // this call.
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                doc.Save(file);
                Logger.Instance.LogInfoMessage("Product entry <{0}> of <{1}> updated.", uniqueName, file);
            }
            catch (InstallationSetInstanceProductException)
            {
                // This type's own exceptions pass through unchanged. Other failures are wrapped
                // once, with the file path added to the message.
                throw;
            }
            catch (Exception ex)
            {
                throw new InstallationSetInstanceProductException("Could not update <" + file + ">: " + ex.Message, ex);
            }
        }
    }
}
