namespace StringResources
{
    /// <summary>
    /// The program's hidden string table. Its texts are not in the source, so each lookup gives back its id as text.
    /// </summary>
    public static class StringLookup
    {
        public static string GetString(int id)
        {
            return id.ToString();
        }
    }
}
