/*
 * Extension methods that assemble an XML-DSig SignedXml: X509 key info from a certificate, plus an
 * enveloped reference to "#DatosEmision" with a SHA-1 or SHA-256 digest. Once the caller has
 * computed the signature, they also append it under the document root.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

public static class HelperExtensions
{
    private static void AddReferenceTransforms(this Reference reference)
    {
        // The enveloped transform leaves the Signature element out of the digest, so the signature
        // can sit inside the referenced content. The true argument keeps comments in the canonical
        // form.
        reference.AddTransform(
            new XmlDsigEnvelopedSignatureTransform(true)
        );
    }

    public static void AddKeyInfo(this SignedXml sxml, X509Certificate2 cert)
    {
        var keyInfo = new KeyInfo();
        var keyInfoData = new KeyInfoX509Data(cert);
        keyInfo.AddClause(keyInfoData);
        sxml.KeyInfo = keyInfo;
    }

    public static void AddSha1Reference(this SignedXml sxml)
    {
        var reference = new Reference()
        {
            Uri = "#DatosEmision",
            DigestMethod = SignedXml.XmlDsigSHA1Url
        };
        reference.AddReferenceTransforms();
        sxml.AddReference(reference);
    }

    public static void AddSha256Reference(this SignedXml sxml, Guid executionId)
    {
        var reference = new Reference()
        {
            Uri = "#DatosEmision",
            DigestMethod = SignedXml.XmlDsigSHA256Url,
            Id = $"xmldsig-{executionId:D}-ref0",
        };
        reference.AddReferenceTransforms();
        sxml.AddReference(reference);
    }

    public static string ExtractResult(this SignedXml sxml, XmlDocument xmlDocument)
    {
        var xmlDigitalSignature = sxml.GetXml();

        // ImportNode is needed because the signature element belongs to a different XmlDocument
        // than the target.
        xmlDocument.DocumentElement.AppendChild(xmlDocument.ImportNode(xmlDigitalSignature, true));

        return xmlDocument.OuterXml;
    }
}
