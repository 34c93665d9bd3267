/*
 * Reads values from a list of claims by claim type: all "role" values, and the single
 * "organization_crmid" and "exp" values as strings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace ZalnoRex.Services.Extensions
{
    public static class ClaimsExtension
    {
        public static IEnumerable<string> GetRoles(this List<Claim> claimList)
        {
            // A null list gives null rather than an empty sequence, and otherwise the result is a
            // deferred query over the list.
            IEnumerable<string> roles = null;
            if (claimList != null)
            {
                roles = claimList
                .Where(x => x.Type == "role")
                .Select(x => x.Value);
            }
            return roles;
        }

        public static string GetOrganizationID(this List<Claim> claimList)
        {
            // Unlike GetRoles, a null list throws here, and SingleOrDefault also throws when the
            // claim type appears more than once.
            Claim organization_id_claim = claimList.SingleOrDefault(x => x.Type == "organization_crmid");
            return organization_id_claim != null ? organization_id_claim.Value : null;
        }

        public static string GetExpirationTime(this List<Claim> claimList)
        {
            Claim expiration_time_claim = claimList.SingleOrDefault(x => x.Type == "exp");
            return expiration_time_claim != null ? expiration_time_claim.Value : null;
        }
    }
}
