/*
 * Checks the signers' output by parsing it and verifying it with SignedXml from
 * System.Security.Cryptography.Xml. The test certificate comes from the data folder beside the
 * test binaries. The Invoice template takes the declared encoding as its placeholder. It declares
 * its namespaces only on the root, while the element to sign sits three levels below it. The
 * Signature helper requires a single signature as the root's last child before returning a loaded
 * SignedXml for CheckSignature.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Xunit;

public class SigningTests
{
    private const string Invoice = "<?xml version=\"1.0\" encoding=\"{0}\"?><fe:Document xmlns:fe=\"urn:test:fe\" xmlns=\"urn:test\">" +
        "<fe:Body><fe:Issue><fe:DatosEmision ID=\"DatosEmision\"><fe:Item>1 &amp; 2</fe:Item></fe:DatosEmision></fe:Issue></fe:Body></fe:Document>";

    /// <summary>
    /// The path is built from the base directory, so the data folder must be copied to the output;
    /// both fields load once for the class.
    /// </summary>
    private static readonly string P12 = Data("signer.p12");

    private static readonly X509Certificate2 Certificate = new X509Certificate2(P12, "secret");

    private static string Data(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);

    private static XmlDocument Load(string xml)
    {
        var doc = new XmlDocument { PreserveWhitespace = true };
        doc.LoadXml(xml);
        return doc;
    }

    /// <summary>
    /// Asserts that the document holds exactly one signature, as the root's last child, and loads it.
    /// </summary>
    private static SignedXml Signature(string signed)
    {
        var doc = Load(signed);
        // The lookup is by namespace, so a Signature element under any prefix counts, and there
        // must be exactly one.
        var signature = Assert.Single(doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl));
        // LastChild is a node, so anything after the signature, even whitespace or a comment,
        // fails this check.
        Assert.Same(doc.DocumentElement.LastChild, signature);
        var xml = new SignedXml(doc);
        xml.LoadXml((XmlElement)signature);
        return xml;
    }

    [Fact]
    public void SignXmlAppendsAnEnvelopedSignatureThatVerifies()
    {
        string signed = new PbComXmlSigner().SignXml("<a><b c=\"1\"><d>text</d></b><!-- kept --></a>", Data("signer.pfx"));

        Assert.Contains("<!-- kept -->", signed);
        // With no arguments, CheckSignature takes the key from the signature's own KeyInfo.
        Assert.True(Signature(signed).CheckSignature());
    }

    [Fact]
    public void SignPutsOneXadesSignatureOnDatosEmisionThatVerifies()
    {
        string signed = new XmlSigner().Sign(string.Format(Invoice, "UTF-8"), P12, "secret");

        // Looking up the qualified name also requires the ds prefix.
        Assert.Single(Load(signed).GetElementsByTagName("ds:Signature"));
        var xml = Signature(signed);
        // Passing true checks only the signature value and skips chain validation, which lets a
        // test certificate pass.
        Assert.True(xml.CheckSignature(Certificate, true));
        // SignedXml resolves the URI through GetIdElement, which also accepts the uppercase ID
        // attribute the template uses.
        Assert.Equal("#DatosEmision", ((Reference)xml.SignedInfo.References[0]).Uri);
    }

    [Theory]
    [InlineData("UTF-16", "UTF-16LE")]
    [InlineData("UTF-16", " utf-16be ")]
    [InlineData("UTF-8", "latin-9")]
    public void SignIdWithEncodingSignsTheTextInTheNamedEncoding(string declared, string encoding)
    {
        // The declared and the named encodings differ in case, surrounding spaces, byte order or
        // kind, and each pair must still yield a signature that verifies.
        string signed = new XmlSigner().SignIdWithEncoding(string.Format(Invoice, declared), P12, "secret", "DatosEmision", encoding);

        Assert.True(Signature(signed).CheckSignature(Certificate, true));
    }

    [Fact]
    public void SignThrowsOnAWrongPasswordAndGivesEmptyWhenTheDocumentIsAlreadySigned()
    {
        var signer = new XmlSigner();
        Assert.ThrowsAny<CryptographicException>(() => signer.Sign(string.Format(Invoice, "UTF-8"), P12, "wrong"));
        // Signing an already signed document gives an empty string rather than an exception or a
        // second signature.
        Assert.Equal("", signer.Sign(signer.Sign(string.Format(Invoice, "UTF-8"), P12, "secret"), P12, "secret"));
    }

    [Fact]
    public void HelperExtensionsBuildADatosEmisionSignatureThatVerifies()
    {
        var executionId = Guid.NewGuid();
        foreach (bool sha256 in new[] { true, false })
        {
            // The only "ID=" in the template is on DatosEmision, so this renames just that
            // attribute to Id.
            var doc = Load(string.Format(Invoice, "UTF-8").Replace("ID=", "Id="));
            var sxml = new SignedXml(doc) { SigningKey = Certificate.GetRSAPrivateKey() };
            sxml.AddKeyInfo(Certificate);
            if (sha256)
            {
                sxml.AddSha256Reference(executionId);
            }
            else
            {
                sxml.AddSha1Reference();
            }
            sxml.ComputeSignature();

            var xml = Signature(sxml.ExtractResult(doc));
            Assert.True(xml.CheckSignature(Certificate, true));
            var reference = (Reference)xml.SignedInfo.References[0];
            Assert.Equal("#DatosEmision", reference.Uri);
            // Only the SHA-256 helper gives the reference an Id, built from the GUID passed to it.
            Assert.Equal(sha256 ? $"xmldsig-{executionId}-ref0" : null, reference.Id);
        }
    }
}
