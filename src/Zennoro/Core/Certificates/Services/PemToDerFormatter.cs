/*
 * Converts PEM bytes to DER by decoding their first PEM block with BouncyCastle; bytes without a
 * PEM header are returned unchanged, so DER input passes straight through.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.OpenSsl;

namespace Zennoro.Core.Certificates.Services
{
    public sealed class PemToDerFormatter
    {
        public byte[] Format(byte[] pem)
        {
            if (!IsPem(pem)) return pem;

            var pemString = Encoding.UTF8.GetString(pem);
            using (var stringReader = new StringReader(pemString))
            {
                var pemReader = new PemReader(stringReader);
                var pemObject = pemReader.ReadPemObject();
                return pemObject.Content;
            }
        }

        private static bool IsPem(byte[] data)
        {
            // Trimming first lets leading whitespace or blank lines before the header still count
            // as PEM; empty input fails the check.
            var pemString = Encoding.UTF8.GetString(data)
                .Trim();

            return pemString.StartsWith("-----BEGIN", StringComparison.InvariantCulture);
        }
    }
}
