/*
 * Loads a PKCS#12 bundle with BouncyCastle and re-emits its contents as three PEM byte arrays: the
 * parent chain, the client certificate and the private keys. Both Split overloads gather the
 * certificate chain and key of every alias. They then either derive the parent chain by linking
 * issuer names to subject names through ExtractParentCertificates and
 * SafelyCompareX509CertificateEntry, or use a caller-supplied root certificate as the chain. Load
 * and chain failures come back as Error<string> values instead of exceptions, but a bundle with no
 * certificate left for the client certificate still throws from First.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using OneOf;
using OneOf.Types;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using Zennoro.Core.Certificates.Models;
using Zennoro.Extensions;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Crypto;

namespace ZalnoRex.Services.Certificate
{
    public sealed class PfxSplitter
    {
        /// <summary>
        ///     Split a pkcs12/pfx certificate file into its components (File, Signing Certificate / Chain and Private Key).
        /// </summary>
        /// <returns>PfxSplitterResult - Pem formatted components of your pfx.</returns>
        public OneOf<PfxSplitterResult, Error<string>> Split(byte[] pfx, SecureString password)
        {
            var store = new Pkcs12Store();

            using var stream = new MemoryStream(pfx);

            try
            {
                // Pkcs12Store.Load takes a char array, so the SecureString is turned into a string
                // and then into chars; a wrong password or malformed bundle throws, and only the
                // exception message is kept in the returned error.
                store.Load(stream, password.ToUnicodeString().ToCharArray());
            }
            catch (Exception e)
            {
                return new Error<string>(e.Message);
            }

            // Aliases is a non-generic collection, so it is cast to strings and materialized once
            // because both queries below walk it.
            var aliases = store.Aliases.Cast<string>().ToArray();

            // The chains of all aliases are flattened into one array, and an alias whose chain is
            // null adds nothing. A certificate that sits in two chains appears twice, which can
            // make the SingleOrDefault lookups in ExtractParentCertificates throw.
            var x509CertificateEntries =
                aliases
                    .SelectMany(x => store.GetCertificateChain(x) ?? Enumerable.Empty<X509CertificateEntry>())
                    .ToArray();

            // This is a deferred query that only runs when EncodeToPem enumerates it; GetKey gives
            // null for aliases without a key, so only key entries remain.
            var asymmetricKeyEntries =
                aliases
                    .Select(x => store.GetKey(x))
                    .Where(x => x != null);

            OneOf<IEnumerable<X509CertificateEntry>, Error<string>> parentCertificates =
                ExtractParentCertificates(x509CertificateEntries);

            if (parentCertificates.IsT1)
            {
                // The chain error is passed on unchanged, for example when there is no self-issued
                // root or no certificate issued by it.
                return parentCertificates.AsT1;
            }

            // ExtractParentCertificates returns a list, so this copies it once and Except and
            // Select below work on a fixed array.
            var parentCertificateEntries = parentCertificates.AsT0 as X509CertificateEntry[] ?? parentCertificates.AsT0.ToArray();

            // The first certificate not in the extracted chain is the client certificate. First
            // throws if none remains.
            var clientCertificate =
                x509CertificateEntries
                    .Except(parentCertificateEntries)
                    .First()
                    .Certificate;

            OneOf<byte[], Error<string>> parentChainAsPem =
                EncodeToPem(parentCertificateEntries.Select(x => x.Certificate));
            OneOf<byte[], Error<string>> clientCertificateAsPem =
                EncodeToPem(new[] {clientCertificate});
            OneOf<byte[], Error<string>> privateKeyAsPem =
                EncodeToPem(asymmetricKeyEntries.Select(x => x.Key));

            var result =
                new[] {parentChainAsPem, clientCertificateAsPem, privateKeyAsPem}
                    .FirstOrDefault(x => x.IsT1);

            // FirstOrDefault yields a default OneOf, holding T0, when no encoding failed, so only
            // a T1 value means an error was found.
            if (result.IsT1)
            {
                return new Error<string>(result.AsT1.Value);
            }

            // PfxSplitterResult takes the client certificate first, then the keys, then the chain,
            // an order that differs from the encoding above.
            return new PfxSplitterResult(clientCertificateAsPem.AsT0, privateKeyAsPem.AsT0, parentChainAsPem.AsT0);
        }

        /// <summary>
        /// Split a pkcs12/pfx certificate file into its components (File, Root, Intermediate, Signing Certificate / Chain and Private Key).
        /// </summary>
        /// <returns>PfxSplitterResult - Pem formatted components of your pfx.</returns>
        public OneOf<PfxSplitterResult, Error<string>> Split(byte[] pfx, SecureString password, X509Certificate rootCer)
        {
            var store = new Pkcs12Store();

            using var stream = new MemoryStream(pfx);

            try
            {
                
                store.Load(stream, password.ToUnicodeString().ToCharArray());
            }
            catch (Exception e)
            {
                return new Error<string>(e.Message);
            }

            var aliases = store.Aliases.Cast<string>().ToArray();

            var x509CertificateEntries =
                aliases
                    .SelectMany(x => store.GetCertificateChain(x) ?? Enumerable.Empty<X509CertificateEntry>())
                    .ToArray();

            var asymmetricKeyEntries =
                aliases
                    .Select(x => store.GetKey(x))
                    .Where(x => x != null);

            // A chain error is only fatal when no root certificate is passed in, and then its
            // message is swapped for one that also suggests supplying the root.
            var parentCertificates = ExtractParentCertificates(x509CertificateEntries);

            if (rootCer == null)
            {
                if (parentCertificates.IsT1)
                {
                    return new Error<string>("Cannot identify the Root certificate in the PKCS12 file. Make sure it contains a valid Root certificate or add the Root certificate below.");
                }
                var parentCertificateEntries = parentCertificates.AsT0 as X509CertificateEntry[] ?? parentCertificates.AsT0.ToArray();

                var parentChainCertificates = parentCertificateEntries.Select(x => x.Certificate);

                var clientCertificate =
                    x509CertificateEntries
                        .Except(parentCertificateEntries)
                        .First()
                        .Certificate;

                var parentChainAsPem = EncodeToPem(parentChainCertificates);
                var clientCertificateAsPem = EncodeToPem(new[] { clientCertificate });
                var privateKeyAsPem = EncodeToPem(asymmetricKeyEntries.Select(x => x.Key));

                var result = new[] {parentChainAsPem, clientCertificateAsPem, privateKeyAsPem}
                             .FirstOrDefault(x => x.IsT1);

                if (result.IsT1)
                {
                    return new Error<string>(result.AsT1.Value);
                }

                return new PfxSplitterResult(clientCertificateAsPem.AsT0, privateKeyAsPem.AsT0,
                    parentChainAsPem.AsT0);
            }
            else
            {
                // The supplied certificate is written as the parent chain, and the bundle's
                // first certificate as the client certificate. Encoding errors are not checked on
                // this path.
                var rootChainCertificate = new[] { rootCer };
                var clientCertificate =
                        x509CertificateEntries.First()
                            .Certificate;

                var parentChainAsPem = EncodeToPem(rootChainCertificate);
                var clientCertificateAsPem = EncodeToPem(new[] { clientCertificate });
                var privateKeyAsPem = EncodeToPem(asymmetricKeyEntries.Select(x => x.Key));

                return new PfxSplitterResult(clientCertificateAsPem.AsT0, privateKeyAsPem.AsT0,
                    parentChainAsPem.AsT0);
            }
        }

        /// <summary>
        /// Writes each object in turn through one PemWriter into a single string, so several
        /// certificates or keys become consecutive PEM blocks, and returns the UTF-8 bytes; an
        /// empty sequence gives an empty array. Only the byte[] case is ever returned, and
        /// exceptions from WriteObject reach the caller.
        /// </summary>
        private static OneOf<byte[], Error<string>> EncodeToPem(IEnumerable<object> objects)
        {
            using var pemFileWriter = new StringWriter();

            var pemWriter = new PemWriter(pemFileWriter);

            foreach (var obj in objects)
            {
                pemWriter.WriteObject(obj);
            }

            return Encoding.UTF8.GetBytes(pemFileWriter.ToString());
        }

        /// <summary>
        /// Builds the chain of issuers above the leaf. It starts from the single self-issued
        /// certificate and repeatedly follows the certificate whose issuer is the previous one's
        /// subject, returning them in root-first order.
        /// </summary>
        private static OneOf<IEnumerable<X509CertificateEntry>, Error<string>> ExtractParentCertificates(
            IEnumerable<X509CertificateEntry> certificates)
        {
            // Accepts null or any sequence, and copies non-arrays once so the repeated queries
            // below do not re-enumerate the input.
            var certs = certificates as X509CertificateEntry[] ?? certificates?.ToArray() ?? Array.Empty<X509CertificateEntry>();

            if (!certs.Any())
            {
                return
                    new Error<string>(
                        "Cannot extract parent certificate because the given list is empty.");
            }

            // Comparing an entry with itself is true when its issuer name equals its own subject
            // name, which marks a self-issued root; two such entries make SingleOrDefault throw.
            var parentCertificate =
                certs
                    .SingleOrDefault(x => SafelyCompareX509CertificateEntry(x, x));

            if (parentCertificate == null)
            {
                return
                    new Error<string>(
                        "Cannot identify the Root certificate in the PKCS12 file. Make sure it contains a valid Root certificate.");
            }

            var certificateChain =
                new List<X509CertificateEntry>
                {
                    parentCertificate
                };

            // Except drops the root so that, as a self-issued certificate, it is not found as its
            // own child; a root that issued two certificates makes SingleOrDefault throw.
            var current =
                certs
                    .Except(certificateChain)
                    .SingleOrDefault(x => SafelyCompareX509CertificateEntry(x, parentCertificate));

            if (current == null)
            {
                return
                    new Error<string>("Chain certificates is missing!");
            }

            while (current != null)
            {
                parentCertificate = current;

                current =
                    certs.SingleOrDefault(x => SafelyCompareX509CertificateEntry(x, parentCertificate));

                // Only a certificate that issued another is added, so the last link, the leaf,
                // stays outside the chain and Split later picks it out with Except.
                if (current != null)
                {
                    certificateChain.Add(parentCertificate);
                }
            }

            return certificateChain;
        }

        /// <summary>
        /// True when left was issued by right, judged only by X509Name.Equivalent on left's issuer
        /// name and right's subject name; any null entry, certificate or name gives false.
        /// </summary>
        private static bool SafelyCompareX509CertificateEntry(X509CertificateEntry left, X509CertificateEntry right)
        {
            if (left == null || right == null)
            {
                return false;
            }

            var leftIssuerDN = left.Certificate?.IssuerDN;

            if (leftIssuerDN == null)
            {
                return false;
            }

            var rightSubjectDN = right.Certificate?.SubjectDN;

            if (rightSubjectDN == null)
            {
                return false;
            }

            return rightSubjectDN.Equivalent(leftIssuerDN);
        }

        private static OneOf<bool, string> ValidObjectLength(object o)
        {
            switch (o)
            {
                case X509Certificate certificate:
                {
                    if (certificate.GetEncoded().Length > 3656)
                    {
                        return string.Format(
                            "Certificate {0} is too big. Only {1}KB is accepted.",
                            certificate.SubjectDN,
                            3.5703125M);
                    }

                    break;
                }
                case AsymmetricKeyParameter keyParameter:
                {
                    if (PrivateKeyInfoFactory.CreatePrivateKeyInfo(keyParameter).GetEncoded()
                        .Length > 3656)
                    {
                        return string.Format(
                            "The private key is too big. Only {0}KB is accepted.",
                            3.5703125M);
                    }

                    break;
                }
                default: throw new NotSupportedException("Object type not supported: " + o.GetType().FullName);
            }

            return true;
        }
    }
}
