using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using Evritra.SystemUpdatePatch.Util.Logging;

namespace Evritra.SystemUpdatePatch.Engine
{
    class XmlValidator
    {
        /// <summary>
        /// Verify the signature of XML file.
        /// </summary>
        /// <param name="rsaPublicKeyFile">The Full Path to RSA public key file</param>
        /// <param name="fileToVerify">The XML file to be validated</param>
        /// <returns>True indicates valid, false indicates not valid.</returns>
        public static bool VerifySignature(string rsaPublicKeyFile, string fileToVerify)
        {
            // An empty path is a caller error and throws; a missing file is logged and returns
            // false.
            if (string.IsNullOrEmpty(rsaPublicKeyFile))
            {
                throw new ArgumentException("RSA public key file path is not specified.");
            }
            else if (!File.Exists(rsaPublicKeyFile))
            {
                EventLogger.WriteError(string.Format("Failed to locate the RSA public key file: {0}.", rsaPublicKeyFile));
                return false;
            }

            if (string.IsNullOrEmpty(fileToVerify))
            {
                throw new ArgumentException("The Xml file to be validated is not specified.");
            }
            else if (!File.Exists(fileToVerify))
            {
                EventLogger.WriteError(string.Format("Failed to locate the Xml file: {0}.", fileToVerify));
                return false;
            }

            // The key imported below replaces this provider's own key before any check.
            RSACryptoServiceProvider RSAKey = new RSACryptoServiceProvider();

            // Format the RSA key from the text in the key file.
            try
            {
                RSAKey.FromXmlString(File.ReadAllText(rsaPublicKeyFile));
            }
            catch (CryptographicException ex)
            {
                EventLogger.WriteError(string.Format("The format of the public key is not valid. Error message: {0}", ex.Message));
                return false;
            }

            XmlDocument xmlDocument = new XmlDocument();
            // Whitespace must stay exactly as it is in the file, because the signed digest covers
            // it; dropping it would make valid files fail.
            xmlDocument.PreserveWhitespace = true;
            // No external resources are resolved while loading. Malformed XML throws from Load
            // instead of returning false.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(fileToVerify);

            SignedXml signedXml = new SignedXml(xmlDocument);

            // Find the "Signature" node and create a new
            // XmlNodeList object.
            XmlNodeList nodeList = xmlDocument.GetElementsByTagName("Signature");

            // Exactly one Signature element is accepted; none or several return false.
            if (nodeList.Count <= 0)
            {
                EventLogger.WriteError(string.Format("No Signature was found in the document: {0}.", fileToVerify));
                return false;
            }

            // Fail if more than one signature was found.
            if (nodeList.Count >= 2)
            {
                EventLogger.WriteError(string.Format("More that one signature was found for the document: {0}.", fileToVerify));
                return false;
            }

            // Load the first <signature> node.
            try
            {
                signedXml.LoadXml((XmlElement)nodeList[0]);
            }
            catch (CryptographicException ex)
            {
                EventLogger.WriteError(string.Format("The format of the public key is not valid. Error message: {0}", ex.Message));
                return false;
            }
           
            // Check the signature and return the result.
            return signedXml.CheckSignature(RSAKey);
        }


        /// <summary>
        /// You can validate the xml file.
        /// </summary>
        /// <param name="schemaFiles">The schema files to be used for validation.</param>
        /// <param name="fileToVerify">The xml file to be validated.</param>
        /// <remarks>
        /// Provide the paths to schema files, paths to xml files. This program verifies
        /// that data conforms to the schema.
        /// </remarks>
        public static bool VerifySchema(string[] schemaFiles, string fileToVerify)
        {
            XmlReaderSettings settings = new XmlReaderSettings();

            // A null target namespace means each schema's own targetNamespace is used. With an
            // empty list no schemas are added, undeclared elements raise only unreported warnings,
            // and a well-formed file passes.
            foreach (string file in schemaFiles)
            {
                XmlTextReader reader = new XmlTextReader(file);
                settings.Schemas.Add(null, reader);
                reader.Close();
            }
                        
            settings.ValidationType = ValidationType.Schema;
            settings.ProhibitDtd = false;
            settings.XmlResolver = null;

            XmlTextReader textReaderToVerify = new XmlTextReader(fileToVerify);
            textReaderToVerify.XmlResolver = null;
            XmlReader readerToVerify = XmlReader.Create(textReaderToVerify, settings);

            bool valid = false;
            // An XmlException from malformed input is not caught here and propagates; the finally
            // block still closes the reader.
            try
            {
                // Reading to the end drives validation. The first schema error throws and ends the
                // loop.
                while (readerToVerify.Read())
                {
                }
                valid = true;
            }
            catch (XmlSchemaException ex)
            {
                EventLogger.WriteError(string.Format("Schema validation error at line {0}, column {1}. Error message: \n{2}",
                    ex.LineNumber, ex.LinePosition, ex.Message));
                valid = false;
            }
            finally
            {
                if (readerToVerify != null)
                {
                    readerToVerify.Close();
                }
            }

            return valid;
        }
    }
}
