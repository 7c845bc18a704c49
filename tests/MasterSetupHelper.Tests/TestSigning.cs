using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace MasterSetupHelper.Tests
{
    /// <summary>
    /// Signs test XML (e.g. DVDInfo.xml of test media) with the private half of the project's test
    /// key pair; the public half is the XmlSigningPublicKey resource of 008.
    /// </summary>
    public static class TestSigning
    {
        public static readonly string KeyFile =
            Path.Combine(Path.GetDirectoryName(typeof(TestSigning).Assembly.Location), "TestSigningKey.xml");

        public static void Sign(XmlDocument doc)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(File.ReadAllText(KeyFile));
                var signedXml = new SignedXml(doc) { SigningKey = rsa };
                var reference = new Reference { Uri = string.Empty };
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signedXml.AddReference(reference);
                signedXml.ComputeSignature();
                doc.DocumentElement.AppendChild(doc.ImportNode(signedXml.GetXml(), true));
            }
        }
    }
}
