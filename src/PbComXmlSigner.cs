/*
 * Signs an XML string with an enveloped RSA-SHA1 XML-DSig signature from a PFX certificate, for
 * COM callers. The text is parsed, one reference covers the whole document, and the Signature
 * element is appended to the root before the document is reserialized.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Security;

[System.Runtime.InteropServices.ClassInterface(
    System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
public class PbComXmlSigner

{
    
    public PbComXmlSigner()
    { }

    public string SignXml(string strXmlDocument, string pfxCertPath)
    {
        

        XmlDocument doc = new XmlDocument();
        doc.LoadXml(strXmlDocument);
        X509Certificate2 cert = new X509Certificate2(pfxCertPath);
        if (doc.DocumentElement == null)
        {
            // A document without a root yields an empty string; the certificate load above throws
            // first on a bad path.
            return "";
        }

        SignedXml signedXml = new SignedXml(doc);
        signedXml.SigningKey = cert.PrivateKey;
        signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
        // An empty Uri signs the whole document; the enveloped transform leaves the Signature
        // element out of the digest, so appending it under the root afterwards keeps the signature
        // verifiable.
        Reference reference = new Reference() { Uri = "", DigestMethod = SignedXml.XmlDsigSHA1Url };
        reference.AddTransform(new XmlDsigEnvelopedSignatureTransform(true));
        reference.AddTransform(new XmlDsigC14NWithCommentsTransform());
        KeyInfo info = new KeyInfo();
        info.AddClause(new KeyInfoX509Data(cert));
        info.AddClause(new RSAKeyValue((RSACryptoServiceProvider)cert.PublicKey.Key));
        signedXml.KeyInfo = info;
        signedXml.AddReference(reference);
        signedXml.ComputeSignature();
        XmlElement el = signedXml.GetXml();
        doc.DocumentElement.AppendChild(doc.ImportNode(el, true));
        return doc.OuterXml;
    }

   
    
}
