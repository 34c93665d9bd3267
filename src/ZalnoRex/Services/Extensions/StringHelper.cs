/*
 * String extensions that hash text into a URL-safe Base64 SHA-256 digest, read a display name or
 * organization name from a JSON object, and copy text into a SecureString.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace ZalnoRex.Services.Extensions
{
    public static class StringHelper
    {
        public static string ConvertToBase64(this string str)
        {
            SHA256 sha256 = SHA256.Create();
            // ASCII encoding turns non-ASCII characters into '?', so such inputs can hash alike;
            // padding is trimmed and '+' and '/' become '-' and '_'.
            return Convert.ToBase64String(sha256.ComputeHash(Encoding.ASCII.GetBytes(str)))
                .TrimEnd('=')
                .Replace('+', '-')
                .Replace('/', '_');
        }

        public static string GetUserName(this string jsonResponse)
        {
            string name = string.Empty;
            var userResponseJson = JsonConvert.DeserializeObject<JObject>(jsonResponse);

            userResponseJson.TryGetValue("given_name", out JToken firstName);

            // The names are joined only when family_name exists; a missing given_name leaves a
            // leading space.
            if (userResponseJson.TryGetValue("family_name", out JToken lastName))
            {
                name += firstName + " " + lastName;
            }

            // A name field overrides the joined value; with neither field, the result is empty.
            if (userResponseJson.TryGetValue("name", out JToken upn))
            {
                name = upn.ToString();
            }

            return name;
        }

        public static string GetCompany(this string jsonResponse)
        {
            var organizationResponseJson = JsonConvert.DeserializeObject<JObject>(jsonResponse);

            if (!organizationResponseJson.TryGetValue("organization_logged_name", out JToken organizationName))
            {
                Log.Error("Organization name could not be retrieved");
            }

            // Returns null when the field is missing, after logging the error.
            return organizationName?.Value<string>();
        }

        public static SecureString ToSecureString(this string source)
        {
            var result = new SecureString();
            foreach (char c in source)
            {
                result.AppendChar(c);
            }

            return result;
        }
    }
}
