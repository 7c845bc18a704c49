/*
 * Reads one attribute of the root element of an XML setup description file. The file is read as
 * text through a UTF-8 reader and parsed, and the reader's encoding is checked before the
 * attribute is looked up. Failures during reading and parsing are logged and rethrown with the
 * file and attribute named.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.DataAccess
{
    public static class SetupInfoXmlData
    {
        public static string GetAttributeInfoFromXml(string setupInfoFile, string attributeName)
        {
            string retValue = string.Empty;

            // Argument problems are thrown before the try block, so they reach the caller unlogged
            // and unwrapped.
            var fileExists = new FileInfo(setupInfoFile);
            if (fileExists.Exists == false)
            {
                throw new ArgumentException("File does not exist: " + setupInfoFile);
            }

            if (string.IsNullOrEmpty(attributeName))
            {
                throw new ArgumentException("Missing argument value for attributeName");
            }

            try
            {
                Encoding encoding = Encoding.GetEncoding("UTF-8");

                using (StreamReader streamReader = new StreamReader(setupInfoFile, encoding))
                {
                    // Convert stream to string for use in XmlDocument
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(streamReader.ReadToEnd());

                    // Verify encoding is UTF8
                    if (!streamReader.CurrentEncoding.Equals(Encoding.UTF8))
                    {
                        // Reached when the reader's encoding after ReadToEnd differs from
                        // Encoding.UTF8, as when a byte order mark made the reader switch
                        // encodings. The general handler below catches this exception, logs it and
                        // wraps it.
                        throw new Exception("Wrong encoding: is not UTF-8");
                    }

                    // Only attributes of the root element are searched; a missing attribute leaves
                    // the result as an empty string rather than failing.
                    XmlAttribute targetDirectoryPropertyNode = xmlDocument.DocumentElement.Attributes[attributeName];

                    if (targetDirectoryPropertyNode != null)
                    {
                        retValue = targetDirectoryPropertyNode.InnerText;
                    }
                }
            }
            catch (XmlException e)
            {
                string message = "Could not get attribute <" + attributeName + "> from: <" + setupInfoFile + ">";
                Logger.Instance.LogErrorMessage(message);
                Logger.Instance.LogErrorMessage("Reason: {0}", e.Message);
                throw new XmlException(message, e);
            }
            catch (Exception e)
            {
                string message = "Could not get attribute <" + attributeName + "> from: <" + setupInfoFile + ">";
                Logger.Instance.LogErrorMessage(message);
                Logger.Instance.LogErrorMessage("Reason: {0}", e.Message);
                throw new Exception(message, e);
            }
            return retValue;
        }
    }
}
