// Stand-in for the FirmaXadesNet library, which no package registry here serves: puts a XAdES-BES
// signature on the element whose Id is ElementIdToSign, with System.Security.Cryptography.Xml.
using System;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using FirmaXadesNet.Signature;
using FirmaXadesNet.Signature.Parameters;

namespace FirmaXadesNet
{
    public class XadesService
    {
        private const string Template =
            "<ds:Signature xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" Id=\"Signature-{0}\"><ds:SignedInfo>" +
            "<ds:CanonicalizationMethod Algorithm=\"http://www.w3.org/TR/2001/REC-xml-c14n-20010315\"/><ds:SignatureMethod Algorithm=\"{1}\"/>" +
            "<ds:Reference Id=\"Reference-{0}\" URI=\"#{2}\"><ds:Transforms><ds:Transform Algorithm=\"http://www.w3.org/2000/09/xmldsig#enveloped-signature\"/></ds:Transforms>" +
            "<ds:DigestMethod Algorithm=\"{3}\"/><ds:DigestValue/></ds:Reference>" +
            "<ds:Reference Type=\"http://uri.etsi.org/01903#SignedProperties\" URI=\"#SignedProperties-{0}\"><ds:DigestMethod Algorithm=\"{3}\"/><ds:DigestValue/></ds:Reference>" +
            "</ds:SignedInfo><ds:SignatureValue/><ds:KeyInfo><ds:X509Data><ds:X509Certificate>{4}</ds:X509Certificate></ds:X509Data></ds:KeyInfo>" +
            "<ds:Object><xades:QualifyingProperties xmlns:xades=\"http://uri.etsi.org/01903/v1.3.2#\" Target=\"#Signature-{0}\">" +
            "<xades:SignedProperties Id=\"SignedProperties-{0}\"><xades:SignedSignatureProperties><xades:SigningTime>{5}</xades:SigningTime>" +
            "<xades:SigningCertificate><xades:Cert><xades:CertDigest><ds:DigestMethod Algorithm=\"{3}\"/><ds:DigestValue>{6}</ds:DigestValue></xades:CertDigest>" +
            "<xades:IssuerSerial><ds:X509IssuerName>{7}</ds:X509IssuerName><ds:X509SerialNumber>{8}</ds:X509SerialNumber></xades:IssuerSerial></xades:Cert>" +
            "</xades:SigningCertificate></xades:SignedSignatureProperties><xades:SignedDataObjectProperties><xades:DataObjectFormat ObjectReference=\"#Reference-{0}\">" +
            "<xades:MimeType>{9}</xades:MimeType></xades:DataObjectFormat></xades:SignedDataObjectProperties></xades:SignedProperties></xades:QualifyingProperties>" +
            "</ds:Object></ds:Signature>";

        public SignatureDocument Sign(Stream input, SignatureParameters parameters)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load(input);
            var element = new SignedXml(document).GetIdElement(document, parameters.ElementIdToSign);
            if (element == null)
            {
                throw new CryptographicException("No element has the Id " + parameters.ElementIdToSign);
            }
            var certificate = parameters.Signer.Certificate;
            using (var hash = parameters.DigestMethod.Create())
            {
                string id = Guid.NewGuid().ToString();
                // The content is digested before the signature is appended, which the enveloped
                // transform leaves out when the content holds it.
                string contentDigest = Digest(element, hash);
                var template = new XmlDocument();
                template.LoadXml(string.Format(Template, id, parameters.SignatureMethod.URI, SecurityElement.Escape(parameters.ElementIdToSign),
                    parameters.DigestMethod.URI, Convert.ToBase64String(certificate.RawData), XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Local),
                    Convert.ToBase64String(hash.ComputeHash(certificate.RawData)), SecurityElement.Escape(certificate.Issuer),
                    BigInteger.Parse("0" + certificate.SerialNumber, NumberStyles.HexNumber), SecurityElement.Escape(parameters.InputMimeType)));
                var signature = (XmlElement)document.DocumentElement.AppendChild(document.ImportNode(template.DocumentElement, true));
                var signedInfo = signature["ds:SignedInfo"];
                var digestValues = signedInfo.GetElementsByTagName("ds:DigestValue");
                digestValues[0].InnerText = contentDigest;
                digestValues[1].InnerText = Digest((XmlElement)signature.GetElementsByTagName("xades:SignedProperties")[0], hash);
                byte[] value = parameters.Signer.SigningKey.SignData(Canonicalize(signedInfo), parameters.SignatureMethod.Hash, RSASignaturePadding.Pkcs1);
                signature["ds:SignatureValue"].InnerText = Convert.ToBase64String(value);
            }
            return new SignatureDocument { Document = document };
        }

        private static string Digest(XmlElement element, HashAlgorithm hash) => Convert.ToBase64String(hash.ComputeHash(Canonicalize(element)));

        /// <summary>
        /// Canonicalizes the element as SignedXml does when it checks it: on its own, with the
        /// namespace declarations of its ancestors that are in scope where it stands.
        /// </summary>
        private static Stream Canonicalize(XmlElement element)
        {
            var copy = new XmlDocument { PreserveWhitespace = true };
            copy.LoadXml(element.OuterXml);
            for (var ancestor = element.ParentNode as XmlElement; ancestor != null; ancestor = ancestor.ParentNode as XmlElement)
            {
                foreach (XmlAttribute attribute in ancestor.Attributes)
                {
                    if ((attribute.Prefix == "xmlns" || attribute.Prefix == "xml" || attribute.Name == "xmlns") && !copy.DocumentElement.HasAttribute(attribute.Name))
                    {
                        copy.DocumentElement.SetAttribute(attribute.Name, attribute.Value);
                    }
                }
            }
            var transform = new XmlDsigC14NTransform();
            transform.LoadInput(copy);
            return (Stream)transform.GetOutput(typeof(Stream));
        }
    }
}
