/*
 * Checks string and claim helpers with fixed inputs. A password round-trips through SecureString,
 * a code verifier is hashed to base64url, and the user-name and company readers parse small JSON
 * objects. The claim helpers pick roles, the organization and the expiry from a claim list.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using Xunit;
using ZalnoRex.Services.Extensions;
using Zennoro.Extensions;

namespace ZalnoRex.Tests
{
    public class ExtensionTests
    {
        [Fact]
        public void StringHelperReadsTheAccount()
        {
            Assert.Equal("pässword 1", "pässword 1".ToSecureString().ToUnicodeString());
            // Base64url SHA-256 of a code verifier, as in RFC 7636's example.
            Assert.Equal("E9Melhoa2OwvFrEMTJguCHaoeK1t8URWbuGJSstw-cM", "dBjftJeZ4CVP-mB92K27uhbUJU1p1r_wW1gFWFOEjXk".ConvertToBase64());
            Assert.Equal("Ann Lee", "{\"given_name\":\"Ann\",\"family_name\":\"Lee\"}".GetUserName());
            // A name field, when present, wins over the given and family names. With only a given
            // name, the result is an empty string.
            Assert.Equal("alee", "{\"given_name\":\"Ann\",\"family_name\":\"Lee\",\"name\":\"alee\"}".GetUserName());
            Assert.Equal("", "{\"given_name\":\"Ann\"}".GetUserName());
            Assert.Equal("Acme", "{\"organization_logged_name\":\"Acme\"}".GetCompany());
            Assert.Null("{}".GetCompany());
        }

        [Fact]
        public void ClaimsExtensionReadsTheToken()
        {
            var claims = new List<Claim> { new Claim("role", "admin"), new Claim("sub", "1"), new Claim("role", "user"), new Claim("organization_crmid", "42"), new Claim("exp", "1700000000") };

            Assert.Equal(new[] { "admin", "user" }, claims.GetRoles());
            // A null list yields null rather than throwing, and an empty list has no expiry.
            Assert.Null(((List<Claim>)null).GetRoles());
            Assert.Equal("42", claims.GetOrganizationID());
            Assert.Equal("1700000000", claims.GetExpirationTime());
            Assert.Null(new List<Claim>().GetExpirationTime());
            claims.Add(new Claim("organization_crmid", "43"));
            // A second organization claim makes the lookup throw InvalidOperationException, so
            // exactly one such claim is expected.
            Assert.Throws<InvalidOperationException>(() => claims.GetOrganizationID());
        }
    }
}
