/*
 * Signs an XmlDocument with an RSA private key given as an XML key string, appending an enveloped
 * XML-DSig Signature element to the root. It checks such signatures against the RSA public key
 * held in a constant. It also converts documents to and from Base64 text of their UTF-8 bytes,
 * written without a byte order mark.
 */
using System;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

namespace ElraNo.net.obteren.arrow.utils
{
  public class XmlUtilities
  {
        private static readonly UTF8Encoding utf8NoBOM = new UTF8Encoding(false);

        /// <summary>
        /// CheckSignature verifies against this public half, while SignXmlDocument takes its
        /// private key from the caller, so a signature passes only when that private key pairs with
        /// this one.
        /// </summary>
        private const string publicKey = "<RSAKeyValue><Modulus>sJi3PvNTUm1W7sySwroCW/05SzoGo9V6VaUub3AvYccRNPvkcT7GSAL/Ai1HInWvwNb8cfG/Jhg+XUVDH/fMEXJJhlcx/5oZlYdHHHlFT1ukiPHzhNHYhd0YFxEL+9+JTEY5b62RJQMsqwXW6vGPiAJfKdCImj9cg4wm85PmDdU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        public static void SignXmlDocument(string privateKey, XmlDocument xmlDoc)
        {
            var signedXml = new SignedXml(xmlDoc);
            var rsaKey = new RSACryptoServiceProvider();
            rsaKey.FromXmlString(privateKey);
            signedXml.SigningKey = rsaKey;

            // An empty Uri references the whole document, and the enveloped transform leaves the
            // Signature element out of the digest, so appending it afterwards keeps the signature
            // valid.
            var reference = new Reference { Uri = "" };
            var env = new XmlDsigEnvelopedSignatureTransform();
            reference.AddTransform(env);

            signedXml.AddReference(reference);
            signedXml.ComputeSignature();

            var xmlDigitalSignature = signedXml.GetXml();
            xmlDoc.DocumentElement.AppendChild(
              xmlDoc.ImportNode(xmlDigitalSignature, true));
        }

        public static bool CheckSignature(XmlDocument xmlDoc)
        {
            var signedXml = new SignedXml(xmlDoc);
            // Only the first element named Signature anywhere in the document is checked, and a
            // document with none yields false rather than an exception.
            var nodeList = xmlDoc.GetElementsByTagName("Signature");

            if (nodeList.Count == 0)
            {
                return false;
            }
            signedXml.LoadXml((XmlElement)nodeList[0]);

            var rsaKey = new RSACryptoServiceProvider();
            rsaKey.FromXmlString(publicKey);

            var result = signedXml.CheckSignature(rsaKey);
            return result;
        }

        public static XmlDocument UuencodeToXml(string buffer)
        {
            if (string.IsNullOrEmpty(buffer))
                return null;

            // Non-Base64 input throws FormatException and malformed XML throws XmlException; only
            // null or empty input returns null.
            var bytes = Convert.FromBase64String(buffer);
            var xmlString = utf8NoBOM.GetString(bytes);

            var result = new XmlDocument();
            result.LoadXml(xmlString);
            return result;
        }

        public static string XmlToUuencode (XmlDocument doc)
        {
                var bytes = utf8NoBOM.GetBytes(doc.OuterXml);
                var uuencodeString = Convert.ToBase64String(bytes);
                return uuencodeString;
        }
    }
}
