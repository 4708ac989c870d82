/*
 * Signs an XML string as an internally detached XAdES signature with RSA-SHA256, covering the
 * element with a given Id, using a password-protected certificate file. Sign and SignId default to
 * the "DatosEmision" Id and to UTF-8. The signature is then moved under the root, and the result
 * is returned as text, or as an empty string on failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using FirmaXadesNet;
using FirmaXadesNet.Crypto;
using FirmaXadesNet.Signature;
using FirmaXadesNet.Signature.Parameters;

public enum GenerationTarget
{
    Infile = 0,
    Megaprint = 1,
}

// Supports custom XML encodings on input (UTF-8/16/16BE/16LE).
[ClassInterface(ClassInterfaceType.AutoDual)]
public class XmlSigner
{
    public XmlSigner()
    {
    }

    public string Sign(string document, string certPath, string passwd)
    {
        return SignId(document, certPath, passwd, "DatosEmision");
    }

    public string SignId(string document, string certPath, string passwd, string idToSign)
    {
        return SignIdWithEncoding(document, certPath, passwd, idToSign, "UTF-8");
    }

    // Lets clients indicate the encoding of the XML bytes they send.
    // Supported values (case-insensitive): "UTF-8", "UTF-16LE", "UTF-16BE".
    public string SignIdWithEncoding(string document, string certPath, string passwd, string idToSign, string encoding)
    {
        Encoding enc;
        // Only spaces are trimmed and case is ignored. Any unlisted name, such as "UTF-16" with a
        // hyphen, falls back to UTF-8, and a null name throws.
        switch (encoding.Trim(' ').ToUpperInvariant())
        {
            case "UTF-16LE":
            case "UTF-16-LE":
            case "UTF16LE":
            case "UTF16":
                enc = Encoding.Unicode; // UTF-16 LE (BOM-less when computed from a string)
                break;

            case "UTF-16BE":
            case "UTF-16-BE":
            case "UTF16BE":
                enc = Encoding.BigEndianUnicode;
                break;

            default:
                enc = Encoding.UTF8;
                break;
        }

        // Signing needs the private key from this file, loaded with PersistKeySet and Exportable;
        // a wrong password or an unreadable file makes the constructor throw.
        X509Certificate2 cert = new X509Certificate2(
            certPath,
            passwd,
            X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);

        // INTERNALLY_DETACHED puts the signature in the same document as the element whose Id is
        // idToSign, but outside that element.
        var parameters = new SignatureParameters
        {
            SignaturePackaging = SignaturePackaging.INTERNALLY_DETACHED,
            InputMimeType = "text/xml",
            ElementIdToSign = idToSign,
            SignatureMethod = SignatureMethod.RSAwithSHA256,
            DigestMethod = DigestMethod.SHA256
        };

        return ParameterizedSign(document, cert, parameters, enc);
    }

    private static string ParameterizedSign(string document, X509Certificate2 certificate, SignatureParameters parameters, Encoding encoding)
    {
        // The encoding only decides how the string becomes the bytes given to the signer; GetBytes
        // writes no byte order mark.
        using (MemoryStream memoryStream = new MemoryStream(encoding.GetBytes(document)))
        {
            using (var signer = parameters.Signer = new Signer(certificate))
            {
                var secureDocument = new XadesService().Sign(memoryStream, parameters);
                // xmlDocument is the same object as secureDocument.Document, so moving the
                // signature node changes the XML returned below.
                if (GetAndCheckDocument(secureDocument, out XmlDocument xmlDocument) && TransposeSignatureNodeAsChildOfDocumentNode(xmlDocument))
                {
                    return secureDocument.Document.OuterXml;
                }
            }
        }
        return "";
    }

    private static bool GetAndCheckDocument(SignatureDocument secureDocument, out XmlDocument xmlDocument)
    {
        if (secureDocument?.Document != null)
        {
            xmlDocument = secureDocument.Document;
            return true;
        }
        xmlDocument = null;
        return false;
    }

    private static bool TransposeSignatureNodeAsChildOfDocumentNode(XmlDocument document)
    {
        // Elements are matched by qualified name, so only a Signature element with the ds prefix
        // counts. Zero matches or several matches make signing return an empty string.
        var signatureNodes = document.GetElementsByTagName("ds:Signature").OfType<XmlElement>().ToList();
        if (signatureNodes.Count != 1)
        {
            return false;
        }
        var signatureNode = signatureNodes.First();
        if (signatureNode.ParentNode == null || document.DocumentElement == null)
        {
            return false;
        }
        signatureNode.ParentNode.RemoveChild(signatureNode);
        document.DocumentElement.AppendChild(signatureNode);
        return true;
    }
}
