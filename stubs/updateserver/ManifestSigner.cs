// Part of the update-server stand-in: signs a manifest in place with the stand-in's private key
// (rsaKeyPrivate.xml beside this file), as an enveloped XML-DSig Signature appended to the root
// element, the form that Sup's XmlValidator checks with rsaKeyPublic.xml.
// Usage: mono ManifestSigner.exe <private key file> <manifest file>
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

static class ManifestSigner
{
    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: ManifestSigner <private key file> <manifest file>");
            return 2;
        }
        RSACryptoServiceProvider key = new RSACryptoServiceProvider();
        key.FromXmlString(File.ReadAllText(args[0]));

        XmlDocument document = new XmlDocument();
        document.PreserveWhitespace = true;
        document.Load(args[1]);

        SignedXml signedXml = new SignedXml(document);
        signedXml.SigningKey = key;
        Reference reference = new Reference("");
        reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
        signedXml.AddReference(reference);
        signedXml.ComputeSignature();

        document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
        document.Save(args[1]);
        return 0;
    }
}
