using System;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Security;

/// <summary>
/// AutoDual exposes the class's public methods to COM clients through a dual interface, so callers
/// can bind early or late.
/// </summary>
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
        // A document with no root element returns an empty string before any signing takes place.
        if (doc.DocumentElement == null)
        {
            return "";
        }

        SignedXml xml = new SignedXml(doc);
        xml.SigningKey = cert.PrivateKey;
        xml.SigningKey = cert.PrivateKey;
        xml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
        // An empty Uri makes the reference cover the whole document. The enveloped transform
        // leaves the Signature element out of the digest, so appending it afterwards keeps the
        // digest valid.
        Reference r = new Reference() { Uri = "", DigestMethod = SignedXml.XmlDsigSHA1Url };
        r.AddTransform(new XmlDsigEnvelopedSignatureTransform(true));
        r.AddTransform(new XmlDsigC14NWithCommentsTransform());
        KeyInfo info = new KeyInfo();
        info.AddClause(new KeyInfoX509Data(cert));
        info.AddClause(new RSAKeyValue((RSACryptoServiceProvider)cert.PublicKey.Key));
        xml.KeyInfo = info;
        xml.AddReference(r);
        xml.ComputeSignature();
        XmlElement el = xml.GetXml();
        // ImportNode is needed because the signature element must belong to doc before it can be
        // appended.
        doc.DocumentElement.AppendChild(doc.ImportNode(el, true));
        return doc.OuterXml;
    }

   
    
}
