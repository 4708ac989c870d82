// Stand-in for the FirmaXadesNet library, which no package registry here serves: the signature and
// digest methods and the signer that XmlSigner hands to XadesService.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace FirmaXadesNet.Crypto
{
    public class SignatureMethod
    {
        public static readonly SignatureMethod RSAwithSHA256 = new SignatureMethod("http://www.w3.org/2001/04/xmldsig-more#rsa-sha256", HashAlgorithmName.SHA256);

        private SignatureMethod(string uri, HashAlgorithmName hash)
        {
            URI = uri;
            Hash = hash;
        }

        public string URI { get; }

        public HashAlgorithmName Hash { get; }
    }

    public class DigestMethod
    {
        public static readonly DigestMethod SHA256 = new DigestMethod("http://www.w3.org/2001/04/xmlenc#sha256", "SHA256");

        private readonly string name;

        private DigestMethod(string uri, string name)
        {
            URI = uri;
            this.name = name;
        }

        public string URI { get; }

        public HashAlgorithm Create() => HashAlgorithm.Create(name);
    }

    /// <summary>
    /// Holds the certificate and its RSA private key, which Dispose releases.
    /// </summary>
    public class Signer : IDisposable
    {
        public Signer(X509Certificate2 certificate)
        {
            Certificate = certificate;
            SigningKey = certificate.GetRSAPrivateKey();
        }

        public X509Certificate2 Certificate { get; }

        public RSA SigningKey { get; }

        public void Dispose() => SigningKey.Dispose();
    }
}
