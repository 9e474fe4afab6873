namespace Torlatro.Acplay.Client
{
    /// <summary>
    /// Gives the text of a resource string for the user's language; the resources hold one language.
    /// </summary>
    public static class LocalizedStringsLibrary
    {
        public static string GetLocalizedStringHelper(string text)
        {
            return text;
        }
    }
}
