/*
 * Reads the supported-OS list from an XML file into DsOsName entries, which
 * DsProduct.SetPreconditionFlags matches against the current OS. The constructor reads the file
 * immediately, so a bad file makes construction fail. Each OSName element anywhere in the document
 * becomes one entry. Trimmed name, SP and warn attributes fill its fields, and missing or blank
 * attributes leave the defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using torneTec.SetupGen.MasterSetup.Core.Validation;

namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
    [DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
    public class DsSupportedOs : DsEntityBase
    {
        [DataMember]
        public List<DsOsName> DsOsNames { get; set; }

        public DsSupportedOs(string configFile)
        {
            DsOsNames = new List<DsOsName>();
            try
            {
                InitFromConfigFile(configFile);
            }
            catch (Exception)
            {
                // The exception is rethrown unchanged, so callers get the wrapped exception from
                // InitFromConfigFile with the file path and the inner reason.
                throw;
            }
        }

        /// <summary>
        /// Initializes from config file.
        /// </summary>
        private void InitFromConfigFile(string configFile)
        {
            try
            {
                Encoding encoding = Encoding.GetEncoding("UTF-8");
                using (StreamReader stream = new StreamReader(configFile, encoding))
                {
                    XmlDocument doc = new XmlDocument();
                    // The text is decoded by the StreamReader before parsing, so an encoding named
                    // in the XML declaration does not change how the bytes are read.
                    doc.LoadXml(stream.ReadToEnd());

                    // GetElementsByTagName matches every descendant element with this exact,
                    // case-sensitive name, at any depth.
                    foreach (XmlNode node in doc.GetElementsByTagName("OSName"))
                    {
                        DsOsName curSupportedOs = new DsOsName();

                        curSupportedOs.OsName = string.Empty;
                        curSupportedOs.OsServicePack = string.Empty;
                        curSupportedOs.OsWarn = false;

                        // Element nodes always have an attribute collection, so every OSName
                        // element is added, even one without attributes, which then keeps an empty
                        // name.
                        if (node.Attributes != null)
                        {
                            XmlAttribute name = node.Attributes["name"];
                            if ((name != null) && (!string.IsNullOrWhiteSpace(name.InnerText)))
                            {
                                curSupportedOs.OsName = name.InnerText.Trim();
                            }

                            XmlAttribute sp = node.Attributes["SP"];
                            if ((sp != null) && (!string.IsNullOrWhiteSpace(sp.InnerText)))
                            {
                                curSupportedOs.OsServicePack = sp.InnerText.Trim();
                            }

                            XmlAttribute warn = node.Attributes["warn"];
                            if ((warn != null) && (!String.IsNullOrWhiteSpace(warn.InnerText)))
                            {
                                // Only "true", ignoring case and surrounding spaces, sets the
                                // flag; "1" or "yes" leave it false.
                                if (warn.InnerText.Trim().Equals("true", StringComparison.OrdinalIgnoreCase))
                                {
                                    curSupportedOs.OsWarn = true;
                                }
                                else
                                {
                                    curSupportedOs.OsWarn = false;
                                }
                            }
                            DsOsNames.Add(curSupportedOs);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any read or parse failure, such as a missing file or malformed XML, is wrapped
                // with the config path and keeps the original exception as the inner exception.
                throw new Exception("Could not read supported Os from: <" + configFile + ">. Reason: ", ex);
            }
        }
    }
}
