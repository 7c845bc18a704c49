/*
 * Checks whether an XML document carries a valid signature made with the RSA key whose public half
 * is stored in the resources. Verify loads that public key and prepares a SignedXml over the
 * document with an enveloped-signature reference. It then checks the signature found in the
 * document against the key. Any exception is logged and reported as an invalid signature.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Windows.Forms;
using System.Xml;
using torneTec.SetupGen.MasterSetup.Helper.Properties;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.Helper.Cryptography
{
    public static class XmlSigning
    {
        public static bool Verify(XmlDocument xmlDoc)
        {
                // Stays false unless a Signature element exists and passes the check, so a missing
                // signature counts as invalid.
                bool result = false;

                try
                {
                    // create RSA class without key container
                    using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                    {

                    // instantiate with public key
                    rsa.FromXmlString(Resources.XmlSigningPublicKey);

                    // instantiate signed xml class
                    SignedXml signedXml = new SignedXml(xmlDoc) { SigningKey = rsa };

                    // instantiate reference
                    Reference reference = new Reference() { Uri = string.Empty };
                    XmlDsigEnvelopedSignatureTransform transform = new XmlDsigEnvelopedSignatureTransform();
                    reference.AddTransform(transform);

                    // add reference
                    signedXml.AddReference(reference);

                    // find signature
                    XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Signature");

                    // Only the first element named Signature is checked, wherever it sits in the
                    // document. An unsigned document returns false without logging anything.
                    if (nodeList.Count > 0)
                    {
                        // load signed xml
                        signedXml.LoadXml((XmlElement)nodeList[0]);

                        // verify signature
                        result = signedXml.CheckSignature(rsa);
                    }
                    }
                }
                catch (Exception e)
                {
                    // A malformed key or malformed signature XML ends up here. Callers see only a
                    // false result, never the exception.
                    Logger.Instance.LogErrorMessage("Verification failed. Reason: " + e.Message);
                }

                return result;
        }
    }
}
