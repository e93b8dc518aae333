/*
 * Holds the claim-type names used to read identity-provider user claims (group, branch, login,
 * user id and name, email, company, branch id, time-zone name) and client credentials. Each is a
 * settable static property, so reassigning one changes the name that every later reader in the
 * process sees.
 */
using System.Security.Claims;
using Newtonsoft.Json;

namespace Zero.Security
{
    public static class ZeroClaimTypes
    {
        // IDP User ClaimTypes
        public static string GroupCode { get; set; } = "group_code";        
        public static string BranchCode { get; set; } = "branch_code";
        public static string LoginName { get; set; } = "login_name";
        public static string UserId { get; set; } = "user_id";
        public static string UserName { get; set; } = "user_name";
        public static string Email { get; set; } = "email";
        public static string efc_company_id { get; set; } = "efc_company_id";
        public static string efc_branch_id { get; set; } = "efc_branch_id";
        public static string ms_time_zone_name { get; set; } = "ms_time_zone_name";
        
        // IDP Client
        public static string ClientSecret { get; set; } = "client_secret";
        public static string ClientId { get; set; } = "client_id";
    }
}
