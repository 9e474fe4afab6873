namespace Torlatro.Acplay.Client.Properties
{
    /// <summary>
    /// The program's resource strings.
    /// </summary>
    internal static class Resources
    {
        /// <summary>Matches any file after a name's series prefix.</summary>
        internal static string PlayListManager_AnyFormat => "*";

        /// <summary>A file name that starts with its episode number.</summary>
        internal static string PlayListManager_NumberFileFormat => "^[0-9]+";
    }
}
