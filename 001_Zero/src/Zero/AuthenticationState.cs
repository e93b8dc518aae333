/*
 * Holds one shared, static OAuth2Authenticator for the whole app.
 */
using Xamarin.Auth;

namespace zero
{
    public class AuthenticationState
    {
        public static OAuth2Authenticator Authenticator;
    }
}
