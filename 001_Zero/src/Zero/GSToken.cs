/*
 * Stores an OAuth 2.0 token response's fields, plus an integer grant time.
 */
namespace zero
{
    class GSToken
    {
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public string token_type { get; set; }
        public int granted_time { get; set; }
    }
}
