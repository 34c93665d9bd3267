/*
 * Holds the certificate, key and parent certificates as immutable byte arrays.
 */
using System.Collections.Immutable;

namespace Zennoro.Core.Certificates.Models
{
    public struct PfxSplitterResult
    {
        public ImmutableArray<byte> Certificate { get; }

        public ImmutableArray<byte> Key { get; }

        public ImmutableArray<byte> ParentCertificates { get; }

        /// <summary>
        /// The arrays are copied, so later changes to the arrays passed in don't reach the stored
        /// values.
        /// </summary>
        public PfxSplitterResult(byte[] certificate, byte[] key, byte[] parentCertificates)
        {
            Certificate = certificate.ToImmutableArray();
            Key = key.ToImmutableArray();
            ParentCertificates = parentCertificates.ToImmutableArray();
        }
    }
}
