/*
 * Reads a product preselection XML file and returns the product set names listed for the Release
 * whose Name matches the given release name. The whole file is decoded as UTF-8, parsed with
 * whitespace preserved, and logged at trace level. Then every Release under
 * /SetupPreSelection/ProductSetPreSelection is checked. For each matching Release, the text of
 * every string element below SalesItem/ProductSetList is collected, at any depth. Problems are
 * reported through the ref message, which ends up holding the last problem text or staying empty.
 * A missing file returns an empty list with an empty message, the same as a file with no match.
 * Any exception returns an empty list, even if names had already been collected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.Helper.PreSelection
{
    public static class PreSelectionXml
    {
        public static List<string> GetProductSetNamesFromVeProFile(string veProFile, string dvdReleaseName, ref string message)
        {
            message = string.Empty;

            List<string> productSetNameList = new List<string>();

            if (new FileInfo(veProFile).Exists)
            {
                try
                {
                    // Decodes as UTF-8; the StreamReader still honours a byte order mark if one is
                    // present.
                    Encoding encoding = Encoding.GetEncoding("UTF-8");

                    using (StreamReader fileReader = new StreamReader(veProFile, encoding))
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        // With no resolver, DTDs or external entities referenced by the file are
                        // not fetched.
                        xmlDocument.XmlResolver = null;
                        xmlDocument.PreserveWhitespace = true;
                        // Loads from already-decoded text, so an encoding named in the XML
                        // declaration has no effect.
                        xmlDocument.LoadXml(fileReader.ReadToEnd());

                        XmlNode node = xmlDocument.DocumentElement;

                        Logger.Instance.LogTraceMessage("####### Start content of XML preselection file: <" + veProFile + "> #######");
                        Logger.Instance.LogTraceMessage("\n" + xmlDocument.OuterXml);
                        Logger.Instance.LogTraceMessage("####### End content of XML preselection file: <" + veProFile + "> #######");

                        if (node == null)
                        {
                            message = "No XML root element in file <" + veProFile + ">";
                            Logger.Instance.LogWarningMessage("No XML root element in file <" + veProFile + ">");
                            return new List<string>();
                        }

                        // The absolute path is case-sensitive, e.g.
                        // <SetupPreSelection><ProductSetPreSelection><Release Name="...">.
                        XmlNodeList nodes = node.SelectNodes("/SetupPreSelection/ProductSetPreSelection/Release");
                        if ((nodes == null) || (nodes.Count == 0))
                        {
                            message = "Missing <Release> nodes element in file <" + veProFile + ">";
                            Logger.Instance.LogWarningMessage("No <Release> nodes element in file <" + veProFile + ">");
                            return new List<string>();
                        }

                        foreach (XmlNode releaseNode in nodes)
                        {
                            // Names are compared ordinally and case-sensitively. Several matching
                            // Release nodes all add to the same list. A Release without a Name
                            // attribute is reported through the message and skipped.
                            if ((releaseNode.Attributes?["Name"] != null) && (releaseNode.Attributes["Name"].Value == dvdReleaseName))
                            {
                                Logger.Instance.LogTraceMessage("Found matching entry for <" + dvdReleaseName + ">");

                                // Relative to this Release, and every SalesItem contributes. For
                                // example,
                                // <SalesItem><ProductSetList><string>Base</string></ProductSetList></SalesItem>
                                // yields "Base".
                                XmlNodeList productStringList = releaseNode.SelectNodes("SalesItem/ProductSetList//string");

                                if (productStringList != null)
                                {
                                    foreach (XmlNode productString in productStringList)
                                    {
                                        // With whitespace preserved, the surrounding whitespace of
                                        // the text stays in the name, and duplicates are kept.
                                        productSetNameList.Add(productString.InnerText);
                                    }
                                }
                            }
                            else if (releaseNode.Attributes?["Name"] != null)
                            {
                                Logger.Instance.LogTraceMessage("Ignoring <" + releaseNode.Attributes["Name"].Value +
                                  "> is not matching <" + dvdReleaseName + "> of this setup.");
                            }
                            else
                            {
                                message = "Missing Attribute \"Name\" in <" + veProFile + ">.";
                                Logger.Instance.LogTraceMessage("Missing Attribute \"Name\" in <" + veProFile + ">.");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    message = "Could not read file: <" + veProFile + ">! Reason: " + ex.Message;
                    Logger.Instance.LogWarningMessage("Could not read file: <" + veProFile + ">! Reason: " + ex.Message);
                    Exception er = ex;
                    // Walks the InnerException chain so that nested causes are logged too.
                    while (er != null)
                    {
                        Logger.Instance.LogWarningMessage("Error message: " + er.Message);
                        er = er.InnerException;
                    }

                    return new List<string>();
                }
            }

            return productSetNameList;
        }
    }
}
