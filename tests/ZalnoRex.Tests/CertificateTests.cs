/*
 * Checks the PFX splitter and the PEM-to-DER formatter against fixture files in a Data folder. A
 * splitter result holds one of two cases: AsT0 gives the certificate, key and parent chain, and
 * AsT1 gives an error whose Value is the message. Each PEM output is compared with a DER fixture
 * after going through the formatter. The last test pins how the formatter works: it keeps only the
 * first PEM block and returns DER input unchanged.
 */
using System.IO;
using System.Linq;
using Org.BouncyCastle.X509;
using Xunit;
using ZalnoRex.Services.Certificate;
using ZalnoRex.Services.Extensions;
using Zennoro.Core.Certificates.Services;

namespace ZalnoRex.Tests
{
    public class CertificateTests
    {
        private readonly PfxSplitter splitter = new PfxSplitter();
        private readonly PemToDerFormatter formatter = new PemToDerFormatter();

        internal static byte[] Data(string name)
        {
            // The path is resolved against the current directory. Other test classes reuse this
            // helper for their expected bytes.
            return File.ReadAllBytes(Path.Combine("Data", name));
        }

        [Fact]
        public void SplitGivesClientCertificateKeyAndChain()
        {
            var result = this.splitter.Split(Data("chain.pfx"), "test".ToSecureString()).AsT0;

            Assert.Equal(Data("client.der"), this.formatter.Format(result.Certificate.ToArray()));
            Assert.Equal(Data("key.der"), this.formatter.Format(result.Key.ToArray()));
            // Root first, then the intermediate.
            Assert.Equal(Data("root.der"), this.formatter.Format(result.ParentCertificates.ToArray()));
            // The parent bundle must hold exactly two PEM certificates; splitting the text on the
            // marker gives one piece more than the number of markers.
            Assert.Equal(2, System.Text.Encoding.UTF8.GetString(result.ParentCertificates.ToArray()).Split(new[] { "BEGIN CERTIFICATE" }, 0).Length - 1);
        }

        [Fact]
        public void SplitReturnsErrorValues()
        {
            // A wrong password yields the error case rather than an exception.
            Assert.True(this.splitter.Split(Data("chain.pfx"), "wrong".ToSecureString()).IsT1);
            Assert.Equal("Cannot identify the Root certificate in the PKCS12 file. Make sure it contains a valid Root certificate.",
                this.splitter.Split(Data("noroot.pfx"), "test".ToSecureString()).AsT1.Value);
            Assert.Equal("Chain certificates is missing!",
                this.splitter.Split(Data("selfsigned.pfx"), "test".ToSecureString()).AsT1.Value);
        }

        [Fact]
        public void SplitWithRootOverload()
        {
            // With a full chain, a null root behaves like the two-argument call. With the root
            // missing, the message instead asks for a root to be supplied.
            Assert.Equal(Data("root.der"), this.formatter.Format(
                this.splitter.Split(Data("chain.pfx"), "test".ToSecureString(), null).AsT0.ParentCertificates.ToArray()));
            Assert.EndsWith("add the Root certificate below.",
                this.splitter.Split(Data("noroot.pfx"), "test".ToSecureString(), null).AsT1.Value);

            var root = new X509CertificateParser().ReadCertificate(Data("root.der"));
            // A root supplied from outside completes the chain that lacks one.
            var result = this.splitter.Split(Data("noroot.pfx"), "test".ToSecureString(), root).AsT0;
            Assert.Equal(Data("root.der"), this.formatter.Format(result.ParentCertificates.ToArray()));
            Assert.Equal(Data("client.der"), this.formatter.Format(result.Certificate.ToArray()));
        }

        [Fact]
        public void PemToDerReadsTheFirstBlockAndPassesDerThrough()
        {
            byte[] der = Data("root.der");
            string pem = "-----BEGIN CERTIFICATE-----\n" + System.Convert.ToBase64String(der) + "\n-----END CERTIFICATE-----\n";

            // The input is the PEM block followed by a copy with a different label, so only the
            // first block may be decoded.
            Assert.Equal(der, this.formatter.Format(System.Text.Encoding.UTF8.GetBytes(pem + pem.Replace("CERTIFICATE", "X"))));
            // DER input comes back as the very same array, not as a copy.
            Assert.Same(der, this.formatter.Format(der));
        }
    }
}
