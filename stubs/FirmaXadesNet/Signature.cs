// Stand-in for the FirmaXadesNet library, which no package registry here serves: what XmlSigner
// asks XadesService for and what it gets back.
using System.Xml;
using FirmaXadesNet.Crypto;

namespace FirmaXadesNet.Signature
{
    public class SignatureDocument
    {
        public XmlDocument Document { get; set; }
    }
}

namespace FirmaXadesNet.Signature.Parameters
{
    public enum SignaturePackaging
    {
        INTERNALLY_DETACHED
    }

    public class SignatureParameters
    {
        public SignaturePackaging SignaturePackaging { get; set; }

        public string InputMimeType { get; set; }

        public string ElementIdToSign { get; set; }

        public SignatureMethod SignatureMethod { get; set; }

        public DigestMethod DigestMethod { get; set; }

        public Signer Signer { get; set; }
    }
}
