namespace ZeroHunter
{
    // Every text of the mod is German and goes to R2API's language API under its token.
    public static class ZeroLocale
    {
        public static void Add(string token, string text) => R2API.LanguageAPI.Add(token, text);
    }
}
